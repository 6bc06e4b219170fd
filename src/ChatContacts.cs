/*
 * The private chat's contacts: who the player talks with, their messages and unread counts, and
 * the ignore list, loaded from the server at start. An incoming message goes to the chat panel
 * when it is open with that player, else it raises the contact's unread count. Also lists the
 * players online.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class ChatContacts : MonoBehaviour, IAwakeable
{
    public class Message
    {
        public string text;
        public bool inicome;
        public int time;
    }

    public class Contact
    {
        public string id;
        public string name;
        public int unreadMessages;
        public List<Message> messages = new List<Message>();

        public void SetMessagesRead()
        {
            if (unreadMessages == 0) return;
            unreadMessages = 0;
            JsonData data = new JsonData();
            data["id"] = id;
            PHP.Request(PHPAction.ChatRead, data);
        }
    }

    public ChatPlayer playerPrefab;
    public Transform contactsContainer;
    public Transform onlineContainer;

    static readonly List<Contact> contacts = new List<Contact>();
    static readonly List<string> ignored = new List<string>();
    static ChatContacts self;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {
        if (Core.isAuthorized)
        {
            PHP.Request(PHPAction.ChatGetData, null, OnData);
        }
    }

    /// <summary>
    /// {"contacts": [{"id", "name", "unread", "messages": [{"text", "in", "time"}]}], "ignored": [id]}
    /// </summary>
    void OnData(JsonData response)
    {
        if (!this || !PHP.IsSuccess(response, false)) return;
        contacts.Clear();
        ignored.Clear();
        foreach (JsonData c in response["contacts"])
        {
            Contact contact = new Contact { id = c["id"].ToString(), name = c["name"].ToString(), unreadMessages = c["unread"].ToInt() };
            foreach (JsonData m in c["messages"])
            {
                contact.messages.Add(new Message { text = m["text"].ToString(), inicome = (bool)m["in"], time = m["time"].ToInt() });
            }
            contacts.Add(contact);
        }
        foreach (JsonData id in response["ignored"])
        {
            ignored.Add(id.ToString());
        }
        Refresh();
    }

    /// <summary>
    /// Asks for the players online and lists them.
    /// </summary>
    public void RefreshOnline()
    {
        PHP.Request(PHPAction.ChatGetOnline, null, OnOnline);
    }

    /// <summary>
    /// {"players": [{"id", "name", "state"}]}
    /// </summary>
    void OnOnline(JsonData response)
    {
        if (!this || !PHP.IsSuccess(response, false)) return;
        onlineContainer.RemoveChildren();
        foreach (JsonData p in response["players"])
        {
            Utils.Instantiate(playerPrefab, onlineContainer).Init(p["id"].ToString(), p["name"].ToString(), p["state"].ToString());
        }
    }

    static void Refresh()
    {
        if (!self) return;
        self.contactsContainer.RemoveChildren();
        foreach (Contact contact in contacts)
        {
            Utils.Instantiate(self.playerPrefab, self.contactsContainer).Init(contact);
        }
    }

    /// <summary>
    /// The contact with this player; an ignored one only when includeIgnored.
    /// </summary>
    public static Contact GetContact(string id, bool includeIgnored = false)
    {
        if (!includeIgnored && IsIgnored(id)) return null;
        return contacts.Find(c => c.id == id);
    }

    public static bool IsIgnored(string id)
    {
        return ignored.Contains(id);
    }

    public static void AddMessage(string id, string message, bool incoming, string name)
    {
        Contact contact = GetContact(id, true);
        if (contact == null)
        {
            contact = new Contact { id = id, name = name };
            contacts.Insert(0, contact);
            Refresh();
        }
        Message msg = new Message { text = message, inicome = incoming, time = Utils.GetTimeStamp() };
        contact.messages.Add(msg);
        if (incoming)
        {
            contact.unreadMessages++;
            if (ChatPanel.IsOpenWithUser(id))
            {
                ChatPanel.AddMessage(msg);
                contact.SetMessagesRead();
            }
        }
    }

    /// <summary>
    /// Private messages of an update: [{"id", "name", "text"}]; those from ignored players are dropped.
    /// </summary>
    public static void OnMessages(JsonData messages)
    {
        foreach (JsonData m in messages)
        {
            string id = m["id"].ToString();
            if (!IsIgnored(id))
            {
                AddMessage(id, m["text"].ToString(), true, m["name"].ToString());
            }
        }
    }

    public static void DeleteContact(string id)
    {
        contacts.RemoveAll(c => c.id == id);
        Refresh();
    }

    public static void SetIgnore(string id, bool state)
    {
        ignored.Remove(id);
        if (state)
        {
            ignored.Add(id);
        }
    }

    public static void Clear()
    {
        contacts.Clear();
        ignored.Clear();
    }
}
