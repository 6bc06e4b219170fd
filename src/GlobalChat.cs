/*
 * Runs a room-based global chat: OnStart builds the room list from the auth config and picks the
 * saved room in the dropdown, ChangeRoom resets the view for a new room, and server poll replies
 * come in through SetMessages or CheckMessagesCallback. Poll payloads carry lastMessageId as "gl"
 * so the server can return only newer messages, and the "gl" in each reply becomes the next
 * cursor. Sending stays locked after each room change until a reply for that room arrives. Send
 * shows the player's own message at once instead of waiting for the next poll.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;

public class GlobalChat : MonoBehaviour, IAwakeable
{
	public GlobalChatMessage messagePrefab;
	public Transform container;
	public Dropdown roomsDropdown;
	public InputField inputField;
	public ScrollRect scrollRect;
	public Text lastMessageText;
	public Button sendButton;
	
	/// <summary>
	/// Internal room names in config order; dropdown option i maps to rooms[i].
	/// </summary>
	private List<string> rooms = new List<string>();
	
	private int lastMessageId;
	/// <summary>
	/// Stays -1 until a room is chosen; code that reads rooms treats any out-of-range value as room
	/// 0.
	/// </summary>
	private int currentRoom = -1;
	private bool canSend;

	public static GlobalChat self;

	private static string RoomFromPrefs
	{
		get { return PlayerPrefs.GetString("global_chat_room", "main"); }
		set { PlayerPrefs.SetString("global_chat_room", value); }
	}

	public void OnAwake()
	{
		self = this;
	}

	public void OnStart()
	{
		rooms = new List<string>();
		roomsDropdown.ClearOptions();
		
		// If chat_rooms is missing or an entry fails to read, the catch appends "main"; rooms
		// added before the failure stay in the list.
		try
		{
			for (int r = 0; r < Core.authData["configs"]["chat_rooms"].Count; r++)
			{
				string roomName = Core.authData["configs"]["chat_rooms"][r].ToString();
				rooms.Add(roomName);
				roomsDropdown.options.Add(new Dropdown.OptionData(Localization.Get("room_" + roomName)));
			}
		}
		catch
		{
			rooms.Add("main");
			roomsDropdown.options.Add(new Dropdown.OptionData(Localization.Get("room_" + "main")));
		}
		
		// IndexOf returns -1 for a saved room that is no longer configured, so Max falls back to
		// the first option.
		roomsDropdown.value = Mathf.Max(0, rooms.IndexOf(RoomFromPrefs));
	}

	public void ClearMessages()
	{
		container.RemoveChildren();
	}

	public void ChangeRoom(int index)
	{
		if (index < 0 || index >= rooms.Count) index = 0;

		// Sending is locked and the cursor reset to 0 so the next poll asks for the new room from
		// the start; CheckMessagesCallback unlocks sending.
		canSend = false;
		sendButton.interactable = false;
		currentRoom = index;
		RoomFromPrefs = rooms[index];
		lastMessageId = 0;
		ClearMessages();
	}

	private void CheckMessages()
	{
		if (!this || rooms.Count == 0) return;
		if (currentRoom < 0 || currentRoom >= rooms.Count) currentRoom = 0;

		JsonData sendData = new JsonData();
		sendData["gl"] = lastMessageId;
		sendData["room"] = rooms[currentRoom];
		sendData["lang"] = Localization.currentLang;
		
		PHP.Request(PHPAction.ChatCheck, sendData, CheckMessagesCallback, false);
	}

	public static JsonData GetDataForRequest()
	{
		if (self.currentRoom < 0 || self.currentRoom >= self.rooms.Count) self.currentRoom = 0;
		JsonData sendData = new JsonData();
		sendData["gl"] = self.lastMessageId;
		sendData["room"] = self.rooms[self.currentRoom];
		sendData["lang"] = Localization.currentLang;
		return sendData;
	}

	public static void SetMessages(JsonData responce)
	{
		if (!self) return;
		self.CheckMessagesCallback(responce);
	}

	private void CheckMessagesCallback(JsonData responce)
	{
		if (!this || rooms.Count == 0) return;
		if (currentRoom < 0 || currentRoom >= rooms.Count) currentRoom = 0;
		// Replies without a room, or for a room other than the current one, are dropped, so a late
		// reply for a room just left cannot fill the new room's view.
		if (!responce.ContainsKey("room")) return;
		if (PHP.IsSuccess(responce, false))
		{
			if (responce["room"].ToString() == rooms[currentRoom])
			{
				canSend = true;
				sendButton.interactable = true;

				if (responce.ContainsKey("global"))
				{
					// The reply's cursor is kept for the next poll; a value of 0 or below is
					// raised to 1.
					lastMessageId = responce["gl"].ToInt();
				    if (lastMessageId <= 0) lastMessageId = 1;

					if (responce["global"].Count > 0)
					{
					    for (int m = 0; m < responce["global"].Count; m++)
					    {
					        GlobalChatMessage message = Utils.Instantiate<GlobalChatMessage>(messagePrefab, container, true, true, true);
					        // Entries are [name, text] or [name, text, extra]; a third element
					        // marks the message as the player's own.
					        message.Init(responce["global"][m][0].ToString(), responce["global"][m][1].ToString(),
					            responce["global"][m].Count == 3);
                            // The preview line ends up showing the last message of the batch.
                            lastMessageText.text = responce["global"][m][0] + ": " + responce["global"][m][1];
						}
					}
				}
			}
		}

        // Any reply carrying a room leaves the cursor at 1 or more, so 0 is sent only until the
        // first such reply after start or a room change.
        if (lastMessageId <= 0) lastMessageId = 1;
	}

	public void Send()
	{
		if (!this || rooms.Count == 0) return;
		if (currentRoom < 0 || currentRoom >= rooms.Count) currentRoom = 0;

		// canSend is false until a reply for the current room has arrived.
		if (!canSend) return;
		
		string message = inputField.text.Trim();
		if (string.IsNullOrEmpty(message))
			return;

		JsonData sendData = new JsonData();
		sendData["msg"] = message;
		sendData["lang"] = Localization.currentLang;
		sendData["room"] = rooms[currentRoom];
		PHP.Request(PHPAction.ChatSend, sendData, Onsend, false);

        // Local echo, coloured as the player's own; the server reply in Onsend does not add or
        // change it.
        GlobalChatMessage newMessage = Utils.Instantiate<GlobalChatMessage>(messagePrefab, container, true, true, true);
        newMessage.Init(Core.user["name"].ToString(), message, true);

		inputField.text = Core.emptyString;

		SetScrollZero();
	}

	private void Onsend(JsonData responce)
	{
		PHP.IsSuccess(responce);
	}

	/// <summary>
	/// The scroll is delayed slightly so the layout can resize the content for the new message
	/// first; a zero normalized position is the bottom of the list.
	/// </summary>
	public void SetScrollZero()
	{
		Invoke("SetScrollZeroDelayed", 0.05f);
	}

	private void SetScrollZeroDelayed()
	{
		scrollRect.normalizedPosition = Vector2.zero;
	}
}
