/*
 * Shows one chat line as "name: message", coloured by whether it is the player's own or incoming.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlobalChatMessage : MonoBehaviour
{
	public Text text;
	public Color myColor;
	public Color incomeColor;

	public void Init(string playerName, string message, bool isMine)
	{
		text.text = playerName+": "+message;
		text.color = isMine ? myColor : incomeColor;
	}
}
