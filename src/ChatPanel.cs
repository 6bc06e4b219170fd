/*
 * Runs the single chat window for one conversation. Init shows the panel for a user, rebuilds the
 * message list from ChatContacts and picks which buttons apply. Send, Delete, Ignore and Unignore
 * post requests through PHP and update ChatContacts and the view at once, without waiting for the
 * reply. The static self is set in OnAwake and serves Open, IsOpenWithUser and AddMessage, so
 * OnAwake must run before any of them.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ChatPanel : MonoBehaviour, IAwakeable
{
    public ChatMessage messagePrefab;
    public Text username;
    public RawImage avatar;
    public Transform grid;
    public ScrollRect scrollRect;
    public InputField input;
    public Button delete;
    public Button ignore;
    public Button unignore;

    private string userId;
    private string playerName;
    private static ChatPanel self;

    void IAwakeable.OnAwake()
    {
        self = this;
    }

    void IAwakeable.OnStart()
    {
    }

    void OnEnable()
    {
        SetScrollZero();
    }

    public static void Open(string id, string name)
    {
        self.Init(id, name);
    }

    public static bool IsOpenWithUser(string id)
    {
        // Both conditions must hold, so a hidden panel that still holds the same id returns false.
        return self.gameObject.activeInHierarchy && self.userId == id;
    }

    public static void AddMessage(ChatContacts.Message msg)
    {
        var message = Utils.Instantiate(self.messagePrefab, self.grid);
        // inicome marks messages from the other user, so it is inverted to get the mine flag.
        message.Init(msg.text, !msg.inicome, msg.time);

        self.SetScrollZero();
    }

    public void Init(string id, string name)
    {
        gameObject.SetActive(true);

        userId = id;
        playerName = name;
        username.text = name;
        input.text = string.Empty;
        avatar.texture = null;
        // The lambda compares userId with the captured id, so a slow download for a previously
        // opened user is dropped instead of showing the wrong avatar.
        BundlesManager.TryLoadAvatar(id, www => { if (userId == id) OnTryLoadAvatar(www); });
        grid.RemoveChildren();

        var contact = ChatContacts.GetContact(id, true);
        bool ignored = ChatContacts.IsIgnored(id);
        if (contact != null)
        {
            // Opening the conversation marks its messages read before they are listed.
            contact.SetMessagesRead();
            delete.gameObject.SetActive(true);
            if (contact.messages.Count > 0)
            {
                foreach (var msg in contact.messages)
                {
                    AddMessage(msg);
                }
            }
        }
        else
        {
            delete.gameObject.SetActive(false);
        }
        // Exactly one of ignore and unignore is shown, chosen from the stored ignore state.
        ignore.gameObject.SetActive(!ignored);
        unignore.gameObject.SetActive(ignored);
    }

    private void OnTryLoadAvatar(UnityWebRequest www)
    {
        // !this is true once the component has been destroyed, which stops a late callback from
        // touching it.
        if (!this)
            return;

        if (!www.isError && www.downloadedBytes > 0)
        {
            Texture2D tex = new Texture2D(1, 1);
            if (tex.LoadImage(www.downloadHandler.data))
            {
                self.avatar.texture = tex;
            }
            else
            {
                self.avatar.texture = null;
            }
        }
    }

    public void SetScrollZero()
    {
        // The reset runs 0.05 s later through Invoke rather than immediately, and each call
        // schedules its own invoke.
        Invoke(nameof(SetScrollZeroDelayed), 0.05f);
    }

    private void SetScrollZeroDelayed()
    {
        // A normalized position of zero is the bottom of the scroll view, where new entries are
        // appended.
        scrollRect.normalizedPosition = Vector2.zero;
    }

    public void Send()
    {
        // For an ignored user a notice is shown and nothing is sent.
        if (ChatContacts.IsIgnored(userId))
        {
            ConfirmPanel.Show(Localization.Get("contact_ignored_write"));
            return;
        }

        // Trimming comes before the empty check, so a message of only spaces is dropped.
        var msg = input.text.Trim();

        if (string.IsNullOrEmpty(msg))
            return;

        JsonData data = new JsonData();
        data["id"] = userId;
        data["msg"] = msg;
        PHP.Request(PHPAction.ChatSend, data, Onsend);

        // The message is stored as outgoing (incoming false) and drawn right after the request is
        // queued; Onsend does not change the view.
        ChatContacts.AddMessage(userId, msg, false, playerName);

        var message = Utils.Instantiate(messagePrefab, grid);
        message.Init(msg, true, Utils.GetTimeStamp());

        input.text = string.Empty;

        // After a send the conversation has a message, so Delete is shown even if Init hid it
        // because there was no contact.
        delete.gameObject.SetActive(true);

        SetScrollZero();
    }

    private void Onsend(JsonData responce)
    {
        PHP.IsSuccess(responce);
    }

    public void Delete()
    {
        ConfirmPanel.Show(Localization.Get("contact_delete_confirm"), DeleteConfirm);
    }

    private void DeleteConfirm(bool confirmed)
    {
        if (confirmed)
        {
            JsonData data = new JsonData();
            data["id"] = userId;
            PHP.Request(PHPAction.ChatDelete, data);

            // The grid and the stored contact are cleared at once, without waiting for the server
            // reply.
            grid.RemoveChildren();
            ChatContacts.DeleteContact(userId);
            delete.gameObject.SetActive(false);
        }
    }

    public void Ignore()
    {
        ConfirmPanel.Show(Localization.Get("contact_ignore_confirm"), IgnoreConfirm);
    }

    private void IgnoreConfirm(bool confirmed)
    {
        if (confirmed)
        {
            JsonData data = new JsonData();
            data["id"] = userId;
            PHP.Request(PHPAction.ChatIgnore, data);
            ChatContacts.SetIgnore(userId, true);

            ignore.gameObject.SetActive(false);
            unignore.gameObject.SetActive(true);
        }
    }

    public void Unignore()
    {
        ConfirmPanel.Show(Localization.Get("contact_unignore_confirm"), UnignoreConfirm);
    }

    private void UnignoreConfirm(bool confirmed)
    {
        if (confirmed)
        {
            JsonData data = new JsonData();
            data["id"] = userId;
            PHP.Request(PHPAction.ChatUnignore, data);
            ChatContacts.SetIgnore(userId, false);

            ignore.gameObject.SetActive(true);
            unignore.gameObject.SetActive(false);
        }
    }
}
