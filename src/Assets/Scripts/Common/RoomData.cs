/*
 * Holds a lobby room's state merged from a SmartFox Room and a JSON payload: seat occupancy,
 * player ranks and names, game flags, theme, team scores and rank limit. RefreshRoomData
 * overwrites these fields on each update and counts how often it ran, and the helpers below answer
 * seat, team and flag questions from that state.
 */
using System.Collections.Generic;
using LitJson;
using SmartFoxClientAPI.Data;

public class RoomData
{
    public int id;
    public string name;

    public List<bool> playerFreeSeats;
    public List<int> playerRanks;
    public List<string> playerNames;

    public string ownerName;
    public int playingTimeoutInterval;

    /// <summary>
    /// Bit flags tested against CHEATING (1), FRIENDLY (2) and LOCKED (4); for example, 5 means
    /// cheating and locked.
    /// </summary>
    public int gameParameters = 0; /* For Cheating, Friendly, Locked */

    public int team1Score;
    public int team2Score;

    protected bool passwordProtected;

    public int rankLimit;

    public const int CHEATING = 1;
    public const int FRIENDLY = 2;

    public const int LOCKED = 4;

    /// <summary>
    /// -1 means no theme, which is exactly what HasTheme tests.
    /// </summary>
    public int themeId = -1;

    public bool AdTheme = false;

    public int VisitsCount { get; set; }

    public RoomData() { }

    public RoomData(Room room, JsonData data)
    {
        RefreshRoomData(room, data);
    }

    public bool HasTheme
    {
        get { return themeId != -1; }
    }

    public void RefreshRoomData(Room room, JsonData data)
    {
        this.id = room.GetId();
        this.name = room.GetName();
        playerFreeSeats = KUtil.intToBinArray((int)data["fpl"]);
        playerRanks = KUtil.intToDecArray((int)data["pri"]);

        gameParameters = (int)data["gp"];
        playingTimeoutInterval = (int)data["t"];
        ownerName = (string)data["ron"];

        JsonData pna = data["pna"];
        // The JSON theme wins; only when it is absent does the room variable "b" supply one, and
        // that case sets AdTheme. AdTheme is not cleared here, so it stays true across later
        // refreshes.
        themeId = JSONUtil.Get(data, "b", -1);
        if (themeId == -1)
        {
            var t= room.GetVariable("b");
            if (t != null)
            {
                themeId = int.Parse(t.ToString());
                AdTheme = true;
            }
        }

        playerNames = new List<string>();
        for (var i = 0; i < pna.Count; i++)
        {
            playerNames.Add(pna[i].ToString());
        }

        object scoreObject = room.GetVariable("Team1Score");
        if (scoreObject != null)
        {
            // The value is unboxed as double first because C# unboxing needs the exact boxed type,
            // and a direct int cast of a boxed double throws.
            this.team1Score = (int)(double)scoreObject;
        }
        else
        {
            team1Score = 0;
        }
        
        scoreObject = room.GetVariable("Team2Score");
        if (scoreObject != null)
        {
            this.team2Score = (int)(double)scoreObject;
        }
        else
        {
            team2Score = 0;
        }

        passwordProtected = room.IsPrivate();

        // "r" takes priority over "rServer"; if neither exists, rankLimit keeps its previous
        // value.
        if (room.GetVariable("r") != null)
        {
             rankLimit = (int)(double)room.GetVariable("r");
        }
        else if (room.GetVariable("rServer") != null)
        {
            rankLimit = (int)(double)room.GetVariable("rServer");
        }

        // The constructor also calls this method, so a new instance starts at 1.
        VisitsCount++;
    }

    public bool isCheating()
    {
        return ((gameParameters & CHEATING) != 0);
    }

    public bool isFriendly()
    {
        return ((gameParameters & FRIENDLY) != 0);
    }

    public bool isLocked()
    {
        return ((gameParameters & LOCKED) != 0);
    }

    public bool isPasswordProtected()
    {
        return passwordProtected;
    }

    public int GetFreeSeatsNumber()
    {
        int count = 0;

        // Reads playerFreeSeats by index up to NUM_OF_PLAYERS, so that list must have at least
        // that many entries.
        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
        {
            if (playerFreeSeats[i])
            {
                count++;
            }
        }

        return count;
    }

	public int GetFreeSeatsNumberForSorting()
	{
		int seatsCount = GetFreeSeatsNumber();
		if (seatsCount == 0) {
			seatsCount = 5; // 5 instead of 4 to be shown last on the list
		}
		return seatsCount;
	}

    public bool HasFreeSeat()
    {
        return GetFreeSeatsNumber() > 0;
    }

	public bool IsTeamHasFreeSeat (int teamIndex)
    {
        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
        {
            // Seats alternate between teams: even indices belong to team 0 and odd ones to team 1.
            if (i % 2 == teamIndex && playerFreeSeats[i])
            {
                return true;
            }
        }
        
        return false;
    }

	public int GetRankLimitForCurrentUser()
    {
        // Returns 0 when the user's rank is below the limit, and otherwise the limit itself.
        if (KUtil.GetRankInt(UserInfo.Rank) < rankLimit)
        {
            return 0;
        }
        else
        {
            return rankLimit;
        }
    }
}
