using System.Collections.Generic;
using UnityEngine;

// Global settings and session state: the server list and the chosen server, remote-config flags, the room being entered.
public static class Config
{
    private const string CurrentServerIdKey = "CurrentServerId";
    private const string LogoVideoSeenKey = "LogoVideoSeen";
    private const string VoiceActorKey = "sound";
    private const string DefaultCardBackDesign = "cardback";

    public static List<SFSConfig> servers = new List<SFSConfig>();

    public static bool autoconnect;
    public static bool connectingShown;
    public static string disconnectReason;
    public static bool autoClickPlayNow;
    public static bool autoConnectFromLinkInvite;

    public static string downMessage;
    public static string NewVersion;
    public static bool isSMSSubscriptionEnabled;

    private static MaintenanceInfo maintenanceInfo = new MaintenanceInfo();
    private static RoomInfo roomInfo = new RoomInfo();
    private static int seatIndex;

    // The saved server's entry (the last one loaded with that id, so the remote list wins over the local config), else the first server.
    public static SFSConfig GetCurrentSFS()
    {
        string id = PlayerPrefs.GetString(CurrentServerIdKey, string.Empty);
        SFSConfig current = null;
        foreach (SFSConfig server in servers)
        {
            if (server.id == id)
            {
                current = server;
            }
        }
        if (current == null && servers.Count > 0)
        {
            current = servers[0];
        }
        return current;
    }

    public static string GetCurrentServerId()
    {
        SFSConfig current = GetCurrentSFS();
        return current != null ? current.id : PlayerPrefs.GetString(CurrentServerIdKey, string.Empty);
    }

    public static void SetCurrentServerId(string id)
    {
        PlayerPrefs.SetString(CurrentServerIdKey, id);
    }

    public static bool isWrongVersion()
    {
        return !string.IsNullOrEmpty(NewVersion) && NewVersion.Trim() != CurrentBundleVersion.version;
    }

    public static bool isDown()
    {
        return !string.IsNullOrEmpty(downMessage);
    }

    public static bool IsLogoVideoSeen()
    {
        return PlayerPrefs.GetInt(LogoVideoSeenKey, 0) == 1;
    }

    public static void SetVideoLogoSeen()
    {
        PlayerPrefs.SetInt(LogoVideoSeenKey, 1);
    }

    // Name of the card-back sprite: the active card back of the inventory, else the original design.
    public static string GetCardBackDesign()
    {
        StoreOwnedItem active = UserInfo.Invenotry.GetActiveCardback();
        return active != null ? DefaultCardBackDesign + active.ItemId : DefaultCardBackDesign;
    }

    // Folder of the chosen voice under Resources/ar/.
    public static string GetVoiceActor()
    {
        return PlayerPrefs.GetString(VoiceActorKey, KConstants.VOICE_ACTOR_ID_TURKI);
    }

    public static MaintenanceInfo GetMaintenanceInfo()
    {
        return maintenanceInfo;
    }

    public static RoomInfo GetRoomInfo()
    {
        return roomInfo;
    }

    public static void SetRoomInfo(RoomInfo info)
    {
        roomInfo = info;
    }

    // 0 for a spectator, 1 to 4 for a seat.
    public static int GetSeatIndex()
    {
        return seatIndex;
    }

    public static void SetSeatIndex(int index)
    {
        seatIndex = index;
    }
}
