/*
 * Every freq seconds, starting after one interval, shows the last frame's rate, floored from
 * 1/deltaTime, and the Photon ping.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSMeter : MonoBehaviour
{
    public Text text;
    public Text pingText;
    public float freq = 0.2f;

    void Start()
    {
        InvokeRepeating("GetFPS", freq, freq);
    }

    private void GetFPS()
    {
        text.text = "fps: " + Mathf.Floor(1f / Time.deltaTime);
        pingText.text = "ping: " + PhotonNetwork.GetPing();
    }
}
