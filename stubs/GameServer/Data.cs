// Stand-in for the game servers' data: the plain objects loaded from the JSON files under GameServer/Data (snake_case names), which the server changes as it answers and a test may change before it acts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GameServer
{
	// server.json: the remote config (baloot.xml), the SmartFox servers hosted, the SMS subscription codes and the app store's subscriptions.
	public class Settings
	{
		public string Version = "1.0.0";
		public bool Sms = true;
		// A <down> message only when set.
		public string DownMessage;
		// A <maintenance> block only when set.
		public Maintenance Maintenance;
		public List<ServerInfo> Servers = new List<ServerInfo>();
		// Code -> days that jsubscribe adds.
		public Dictionary<string, int> SubscriptionCodes = new Dictionary<string, int>();
		// App-store subscription product id -> days that mobile_payment_validate2 adds.
		public Dictionary<string, int> SubscriptionProducts = new Dictionary<string, int>();
	}

	public class Maintenance
	{
		public string DownTimeString;
		public DateTime ShutdownDatetime;
		// Seconds after the server starts, instead of a fixed shutdown_datetime.
		public int? ShutdownIn;
		public string ShutdownMessage;
		public List<string> Servers = new List<string>();
	}

	// One SmartFox server of the list: an endpoint at 127.0.0.1:Port in this process.
	public class ServerInfo
	{
		public int Id;
		public string Name;
		public int Port;
		public int Users;
		public int MaxUsers = 500;
		// Listed with empty users and refusing connections.
		public bool Offline;
		public string Zone = "Baloot";
		public string DefaultRoom = "Lobby";
		public string XtName = "baloot";
		public string XtZoneName = "balootZone";
		public string XtScript = "baloot.js";
	}

	// accounts.json
	public class Account
	{
		public int Id;
		public string Login;
		public string Email;
		public string Password;
		public string Name;
		// new, beginner, intermediate, advanced, professional, expert, master, elite, king
		public string Rank = "beginner";
		public int Points;
		public int NumericRank;
		// 1 moderator, 2 ghost, 3 advanced
		public int Moderator;
		public bool HasAvatar;
		public long AvatarVersion;
		// "subscribed", "trial", "expired" or empty; the days decide whether the game counts the user as subscribed.
		public string SubscriptionStatus = "";
		public int SubscriptionType;
		public int FreeDays;
		public int DailyDays;
		public int WeeklyDays;
		public int RoomThemeDays;
		public int Aces;
		public List<OwnedItem> Owned = new List<OwnedItem>();
		// Banned until then (logKO with adp.ku and adp.kr).
		public DateTime? BannedUntil;
		public string BanReason;
		// Must log in on that server (logKO with adp.lsi on the others).
		public int? Server;
		public string RecoveryCode;
		public string ReferralId;
		public List<Referral> Referrals = new List<Referral>();
		public string ReferredBy;
	}

	public class OwnedItem
	{
		public int Id;
		public int ItemId;
		public bool IsDefault;
		public bool IsExpired;
	}

	public class Referral
	{
		public bool IsNew = true;
		// 0 subscription (amount in seconds), 1 aces
		public int RewardType;
		public int Amount;
	}

	// rooms.json: the zone's game rooms; a room a client creates is added here.
	public class ZoneRoom
	{
		public int Id;
		public string Name;
		public string Password = "";
		// Lowest rank that may sit (KUtil.GetRankInt numbers: beginner 1 ... king 8).
		public int Rank = 1;
		public bool Cheating;
		public bool Friendly;
		// AI timer constant (1, 2 or 6).
		public int Speed = 2;
		// Id of the owner: a seated player's or an account's.
		public int Owner = -1;
		// Store item id of the room's theme, or -1.
		public int Theme = -1;
		public int Team1Score;
		public int Team2Score;
		// Seats config "u1,u2,u3,u4,r1,r2,r3,r4": human seats, then replaceable seats.
		public string Pcs = "1,1,1,1,1,1,1,1";
		// Seats 1 to 4: a stand-in player, an AI, or null (free).
		public List<Seat> Seats = new List<Seat>();
		// Account ids refused with you_have_been_kicked.
		public List<int> Kicked = new List<int>();

		// The variables a client created the room with.
		[JsonIgnore] public Dictionary<string, object> Variables = new Dictionary<string, object>();
		[JsonIgnore] internal bool IsLobby;
		[JsonIgnore] internal ZoneUser Creator;
		[JsonIgnore] internal ZoneUser[] SeatUsers = new ZoneUser[4];
		[JsonIgnore] internal List<ZoneUser> Watchers = new List<ZoneUser>();
	}

	public class Seat
	{
		public int Id;
		public string Name;
		public string Rank = "beginner";
		public int Points;
		public bool HasAvatar;
		// The Facebook id of a player whose picture comes from Facebook.
		public string Facebook;
		public bool Ai;
	}

	// store.json: the categories of get_inventory, in the names StoreCategory and StoreItem read.
	public class StoreData
	{
		public List<Category> Categories = new List<Category>();
	}

	public class Category
	{
		public int Id;
		// CATEGORY_TYPE numbers: 0 golden cards (aces packs), 1 cards, 3 rooms, 6 gifts.
		public int Type;
		public string Name;
		public List<StoreItem> Items = new List<StoreItem>();
	}

	public class StoreItem
	{
		public int Id;
		public string Name;
		public string Description = "";
		public string Image;
		public int VirtualPrice;
		public int Amount;
		public string ProductIdGlobal;
		// Seconds (a gift's lifetime, a room theme's days).
		public long Duration;
		public bool IsAdvertisement;
	}

	internal static class DataFiles
	{
		internal static readonly JsonSerializerOptions Options = new JsonSerializerOptions {
			PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
			PropertyNameCaseInsensitive = true,
			IncludeFields = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			AllowTrailingCommas = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		internal static string ShippedFolder
		{
			get { return Path.Combine(AppContext.BaseDirectory, "GameServer", "Data"); }
		}

		// A file of the given folder, else the shipped one.
		internal static string Read(string folder, string name)
		{
			string path = folder != null ? Path.Combine(folder, name) : null;
			if (path == null || !File.Exists(path))
				path = Path.Combine(ShippedFolder, name);
			return File.ReadAllText(path);
		}

		internal static T Load<T>(string folder, string name)
		{
			return JsonSerializer.Deserialize<T>(Read(folder, name), Options);
		}
	}
}
