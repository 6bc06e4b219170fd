/*
 * Drives one row of a player list. The row shows a name, an optional status and, when a
 * ChatContacts contact is known, an unread counter that is refreshed every frame. Chat and Profile
 * open the shared panels for that player.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatPlayer : MonoBehaviour
{
    public Text nameText;
    public Text newMessages;
    public Image statusBg;
    public Color menuColor, battleColor;
    public Localization status;

    private string id;
    private string playerName;
    private ChatContacts.Contact contact;

    public void Init(string id, string name, string state)
    {
        contact = null;
        this.id = id;
        playerName = name;
        nameText.text = name;

        if (!string.IsNullOrEmpty(state))
        {
            statusBg.gameObject.SetActive(true);
            // Only "menu" gets menuColor; any other non-empty state, e.g. "battle", gets
            // battleColor and the phrase key "status_battle".
            statusBg.color = state == "menu" ? menuColor : battleColor;
            status.SetPhrase("status_" + state);
        }
        else
        {
            statusBg.gameObject.SetActive(false);
	}

        // If no contact comes back, Update never shows the badge for this row.
        contact = ChatContacts.GetContact(id);
        newMessages.gameObject.SetActive(false);
    }

    public void Init(ChatContacts.Contact contact)
    {
        this.contact = contact;
        id = contact.id;
        playerName = contact.name;
        nameText.text = contact.name;

        // Rows built from a contact never show a status.
        statusBg.gameObject.SetActive(false);
        newMessages.gameObject.SetActive(false);
    }

    void Update()
    {
        if (contact != null)
        {
            newMessages.gameObject.SetActive(contact.unreadMessages > 0);
            newMessages.text = contact.unreadMessages.ToString();
        }
    }

    public void Chat()
    {
        // A row without an id does nothing when clicked.
        if (!string.IsNullOrEmpty(id))
        {
            newMessages.gameObject.SetActive(false);
            ChatPanel.Open(id, playerName);
        }
    }

    public void Profile()
    {
        if (!string.IsNullOrEmpty(id))
        {
            ChatProfile.Open(id, playerName);
        }
    }
}
