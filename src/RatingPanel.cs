/*
 * One row of the ratings: position, name and rating, marked when it is the player's own.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class RatingPanel : MonoBehaviour
{
    public Text position;
    public Text playerName;
    public Text rating;
    public GameObject mine;

    /// <summary>
    /// A row of the server's list: {"r": place from 0, "name", "mmr"}.
    /// </summary>
    public void Init(JsonData data, bool isMine)
    {
        position.text = (data["r"].ToInt() + 1).ToString();
        playerName.text = data["name"].ToString();
        rating.text = data["mmr"].ToString();
        mine.SetActive(isMine);
    }
}
