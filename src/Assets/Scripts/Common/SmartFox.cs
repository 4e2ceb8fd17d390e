/*
 * Owns the app's single SmartFox client and wires its global events to the UI: a lost connection
 * records a reason and opens the disconnected screen, a logout returns to login, and debug
 * messages go to KLogger. The handlers are attached once, in the constructor, to static SFSEvent
 * events.
 */
using System;
using UnityEngine;
using System.Collections;
using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;

public class SmartFox : Singleton<SmartFox>
{
    public SmartFoxClient client;
    
    protected SmartFox()
    {
        client = new SmartFoxClient();
        client.runInQueueMode = true;
        client.smartConnect = false;
        Debug.Log("Initialized Smartfox v" + client.GetVersion());

        SFSEvent.onDebugMessage += OnDebugMessage;
        SFSEvent.onConnectionLost += OnConnectionLost;
        SFSEvent.onLogout += OnLogout;
    }

    private void OnConnectionLost()
    {
        // Set before the screen loads, so the disconnected screen can show it.
        Config.disconnectReason = "Connection Lost";
        ScreenManager.Instance.LoadDisconnected();
    }

    private void OnDebugMessage(string message)
    {
        // Messages starting with "ERROR" go through LogError, and every other message goes through
        // Log.
        if (message.StartsWith("ERROR"))
        {
            KLogger.LogError("[SFS DEBUG] " + message);
        }
        else
        {
            KLogger.Log("[SFS DEBUG] " + message);
        }
    }

    private void OnLogout()
    {
        ScreenManager.Instance.LoadLogin();
    }

    private void OnUserEnterRoom(int roomId, User user)
    {
    }

    private void OnUserLeaveRoom(int roomId, int userId, string userName)
    {
    }

    private void onRoomDeleted(Room room)
    {
    }

    private void onRoomAdded(Room room)
    {
    }

    private void onRoomListUpdate(System.Collections.Hashtable roomList)
    {
    }

    private void OnUserVariablesUpdate(User user, System.Collections.Hashtable changedVars)
    {
    }

    private void OnPublicMessage(string message, User sender, int roomId )
    {
    }
}
