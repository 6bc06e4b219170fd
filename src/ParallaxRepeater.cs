/*
 * Describes one parallax tile: its unscaled width, whether it follows the camera, and the effect
 * objects that SetFX shows or hides.
 */
using UnityEngine;

public class ParallaxRepeater : MonoBehaviour
{
    public float width;
    public bool attachedToCamera;
    public float parallax;
    public GameObject[] fx;

    [HideInInspector]
    public int index;
    [HideInInspector]
    public Vector3 initialPosition;

    public void ParallaxUpdate()
    {

    }

    public void SetFX(bool state)
    {
        foreach (GameObject item in fx)
        {
            item.SetActive(state);
        }
    }
}
