/*
 * Keeps every public chat message received while this object lives, in arrival order, and renders
 * the list on request. GetChatText joins each message's GetUserName and GetMessage, and
 * GetChatUsersInfoString lists each distinct GetUserDbId and GetUserName pair once, in first-seen
 * order.
 */
using System.Collections.Generic;
using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;
using UnityEngine;

public class ChatBox : MonoBehaviour {

    public static ChatBox Instance;

    private List<ChatMessage> messages = new List<ChatMessage>();

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // The handler is added in Start and removed in OnDestroy, and messages is never cleared in
        // between.
        SFSEvent.onPublicMessage += OnPublicMessage;
    }

    void OnDestroy()
    {
        SFSEvent.onPublicMessage -= OnPublicMessage;
    }

    private void OnPublicMessage(string message, User sender, int roomId)
    {
        // The user variable "n" is preferred as the shown name, and the SmartFox user name is used
        // when it is absent.
        object displayedName = sender.GetVariable("n");
        messages.Add(new ChatMessage(message, displayedName != null ? displayedName.ToString() : sender.GetName(), sender.GetName()));
    }

    public string GetChatText()
    {
        List<string> lines = new List<string>();
        foreach (ChatMessage message in messages)
        {
            lines.Add(message.GetUserName() + ": " + message.GetMessage());
        }
        return string.Join("\n", lines);
    }

    public string GetChatUsersInfoString()
    {
        List<string> lines = new List<string>();
        foreach (ChatMessage message in messages)
        {
            string line = message.GetUserDbId() + ": " + message.GetUserName();
            // Duplicates are matched on the whole line, so one id with two different names gives
            // two lines.
            if (!lines.Contains(line))
            {
                lines.Add(line);
            }
        }
        return string.Join("\n", lines);
    }
}
