/*
 * One open bid in the battles list: who waits, the car's rating and how long; Take joins its room.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class BattleBid : MonoBehaviour
{
    public Text playerName;
    public Text rating;

    string roomName;

    /// <summary>
    /// Shows a bid of the server's list: {"room", "name", "rating"}.
    /// </summary>
    public void Init(JsonData data)
    {
        roomName = data["room"].ToString();
        Check(data);
    }

    public void Check(JsonData data)
    {
        playerName.text = data["name"].ToString();
        rating.text = data["rating"].ToString();
    }

    public void Take()
    {
        BattlesList.TakeBid(roomName);
    }
}
