// Stand-in for the game's SmartFox zone and its extensions, in process: the listed endpoints, zone login, lobby and game rooms, seats, user and room variables, the lobby's extension commands, every other command recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using SmartFoxClientAPI;
using ClientRoom = SmartFoxClientAPI.Data.Room;
using ClientUser = SmartFoxClientAPI.Data.User;
using RoomVariable = SmartFoxClientAPI.Data.RoomVariable;

namespace GameServer
{
	// A user of the zone: a logged-in client, or a stand-in player sitting in a room of the data.
	internal class ZoneUser
	{
		public int Id;
		// The account's (or player's) id, as the game reads user names.
		public string Name;
		public Dictionary<string, object> Vars = new Dictionary<string, object>();
		public Account Account;
		public Session Session;
		public ZoneRoom Room;
		// 0 watching, 1 to 4 seated.
		public int Seat;

		public string DisplayName
		{
			get { object n; return Vars.TryGetValue("n", out n) ? n.ToString() : Name; }
		}
	}

	// One SmartFox server of the list.
	internal class Endpoint : IStandInEndpoint
	{
		public readonly ServerInfo Info;
		private readonly Zone zone;

		public Endpoint(Zone zone, ServerInfo info)
		{
			this.zone = zone;
			Info = info;
		}

		public IStandInSession Open(SmartFoxClient client)
		{
			return zone.Open(this, client);
		}
	}

	// One client connection.
	internal class Session : IStandInSession
	{
		public readonly Endpoint Endpoint;
		public readonly SmartFoxClient Client;
		public ZoneUser User;
		private readonly Zone zone;

		public Session(Zone zone, Endpoint endpoint, SmartFoxClient client)
		{
			this.zone = zone;
			Endpoint = endpoint;
			Client = client;
		}

		public void Login(string zoneName, string name, string password) { zone.Login(this, zoneName, name, password); }
		public void GetRoomList() { zone.GetRoomList(this); }
		public void JoinRoom(object room) { zone.JoinRoom(this, room); }
		public void CreateRoom(NewRoomDescriptor room) { zone.CreateRoom(this, room); }
		public void SendXtMessage(string message) { zone.Extension(this, message); }
		public void SetUserVariables(Hashtable variables) { zone.SetUserVariables(this, variables); }
		public void Close() { zone.Close(this); }
	}

	internal class Zone
	{
		private const int LobbyId = 1;

		private readonly StandInServer server;
		private readonly List<Endpoint> endpoints = new List<Endpoint>();
		private readonly List<Session> sessions = new List<Session>();
		private readonly ZoneRoom lobby;
		private readonly Dictionary<Seat, ZoneUser> players = new Dictionary<Seat, ZoneUser>();
		private int nextUserId = 1;

		public Zone(StandInServer server)
		{
			this.server = server;
			lobby = new ZoneRoom { Id = LobbyId, Name = server.Settings.Servers.Count > 0 ? server.Settings.Servers[0].DefaultRoom : "Lobby", IsLobby = true };
			foreach (ServerInfo info in server.Settings.Servers)
			{
				Endpoint endpoint = new Endpoint(this, info);
				endpoints.Add(endpoint);
				StandInEndpoints.Register("127.0.0.1", info.Port, endpoint);
			}
		}

		public void Stop()
		{
			foreach (Endpoint endpoint in endpoints)
				StandInEndpoints.Unregister("127.0.0.1", endpoint.Info.Port, endpoint);
			DropAll();
		}

		// ---- connection and login ----

		public Session Open(Endpoint endpoint, SmartFoxClient client)
		{
			lock (server.Sync)
			{
				if (endpoint.Info.Offline)
					return null;
				Session session = new Session(this, endpoint, client);
				sessions.Add(session);
				server.Record("sfs connect 127.0.0.1:" + endpoint.Info.Port);
				return session;
			}
		}

		public void Close(Session session)
		{
			lock (server.Sync)
			{
				server.Record("sfs disconnect" + (session.User != null ? " " + session.User.Account.Email : string.Empty));
				End(session);
			}
		}

		public void DropAll()
		{
			foreach (Session session in sessions.ToList())
			{
				End(session);
				session.Client.ReceiveConnectionLost();
			}
		}

		private void End(Session session)
		{
			if (session.User != null)
				Leave(session.User);
			session.User = null;
			sessions.Remove(session);
		}

		// The login extension: the name carries the platform's letter (s desktop, h Android, a iPhone).
		public void Login(Session session, string zoneName, string name, string password)
		{
			lock (server.Sync)
			{
				server.Record("sfs login " + zoneName + " " + name);
				string login = name.Substring(1);
				Account account = server.Accounts.FirstOrDefault(a => StandInServer.Same(a.Login, login) || StandInServer.Same(a.Email, login));
				if (account == null || account.Password != password)
				{
					Answer(session, Obj("_cmd", "logKO", "err", "error_incorrect_user_password"));
					return;
				}
				if (account.Server != null && account.Server.Value != session.Endpoint.Info.Id)
				{
					Answer(session, Obj("_cmd", "logKO", "err", "error_wrong_server", "adp", Obj("lsi", account.Server.Value)));
					return;
				}
				if (account.BannedUntil != null && account.BannedUntil.Value > DateTime.Now)
				{
					Answer(session, Obj("_cmd", "logKO", "err", "error_user_banned",
						"adp", Obj("ku", StandInServer.UnixMilliseconds(account.BannedUntil.Value), "kr", account.BanReason ?? string.Empty)));
					return;
				}
				if (session.User != null)
					Leave(session.User);
				ZoneUser user = new ZoneUser { Id = nextUserId++, Name = account.Id.ToString(), Account = account, Session = session };
				user.Vars["n"] = account.Name;
				user.Vars["score"] = account.Points * 100;
				user.Vars["rank"] = account.NumericRank;
				user.Vars["badge"] = account.Rank;
				user.Vars["isMod"] = account.Moderator;
				if (account.HasAvatar)
					user.Vars["ha"] = 1;
				int cardBack = ActiveCardBack(account);
				if (cardBack != -1)
					user.Vars["c"] = cardBack;
				session.User = user;

				Dictionary<string, object> ok = Obj("_cmd", "logOK", "uname", account.Name, "email", account.Email, "user_id", user.Id,
					"rank", account.Rank, "is_moderator", account.Moderator, "ha", account.HasAvatar, "untied", true);
				AddSubscription(ok, account);
				if (account.Referrals != null && account.Referrals.Count > 0)
				{
					ok["referrals"] = account.Referrals.Select(r => Obj("is_new", r.IsNew, "reward_type", r.RewardType, "amount", r.Amount)).ToList();
					foreach (Referral referral in account.Referrals)
						referral.IsNew = false;
				}
				Answer(session, ok);
			}
		}

		private static void AddSubscription(Dictionary<string, object> message, Account account)
		{
			message["subt"] = account.SubscriptionType;
			message["fsd"] = account.FreeDays;
			message["dsd"] = account.DailyDays;
			message["wsd"] = account.WeeklyDays;
			message["st"] = account.SubscriptionStatus ?? string.Empty;
			message["rtd"] = account.RoomThemeDays;
		}

		private int ActiveCardBack(Account account)
		{
			Category cards = server.Store.Categories.FirstOrDefault(c => c.Type == 1);
			OwnedItem active = account.Owned.FirstOrDefault(o => o.IsDefault && cards != null && cards.Items.Any(i => i.Id == o.ItemId));
			return active != null ? active.ItemId : -1;
		}

		// ---- rooms ----

		public void GetRoomList(Session session)
		{
			lock (server.Sync)
			{
				server.Record("sfs room_list");
				SyncRooms();
				session.Client.ReceiveRoomList(AllRooms().Select(r => Snapshot(r, false)).ToList());
			}
		}

		public void JoinRoom(Session session, object which)
		{
			lock (server.Sync)
			{
				server.Record("sfs join " + which);
				SyncRooms();
				ZoneRoom room = AllRooms().FirstOrDefault(r => StandInServer.Same(r.Name, Convert.ToString(which)));
				// Rooms are looked up only by name, so a numeric room id matches nothing unless a
				// room has that name; SmartFox's joinRoom also takes a room id. Any room with a
				// password is refused here, because no password reaches this stub, while SmartFox
				// checks the password it is given.
				if (session.User == null)
					session.Client.ReceiveJoinRoomError("You are not logged in");
				else if (room == null)
					session.Client.ReceiveJoinRoomError("The room " + which + " does not exist");
				else if (room.Password != string.Empty)
					session.Client.ReceiveJoinRoomError("The room needs a password");
				else
					MoveTo(session.User, room, 0);
			}
		}

		public void CreateRoom(Session session, NewRoomDescriptor descriptor)
		{
			lock (server.Sync)
			{
				Dictionary<string, object> variables = new Dictionary<string, object>();
				foreach (RoomVariable variable in descriptor.GetVariables())
					variables[variable.GetName()] = variable.GetValue();
				server.Record("sfs create_room " + StandInServer.Json(Obj("name", descriptor.GetName(), "password", descriptor.GetPassword(),
					"max_users", descriptor.GetMaxUsers(), "is_game", descriptor.IsGame(), "variables", variables,
					"extension", descriptor.GetExtension().GetName() + " " + descriptor.GetExtension().GetScript())));
				SyncRooms();
				ZoneUser user = session.User;
				if (user == null)
					return;
				if (AllRooms().Any(r => StandInServer.Same(r.Name, descriptor.GetName())))
				{
					session.Client.ReceiveCreateRoomError("Room name already taken");
					return;
				}
				int flags = IntOf(variables, "p", 0);
				// The descriptor's maximum user count and game flag go only into the record. Every
				// created room is treated as a game room, and no join or seat is refused because a
				// room is full, unlike SmartFox, which enforces a room's user limit.
				ZoneRoom room = new ZoneRoom {
					Name = descriptor.GetName(), Password = descriptor.GetPassword(), Rank = IntOf(variables, "r", 1),
					Cheating = (flags & 1) != 0, Friendly = (flags & 2) != 0, Speed = IntOf(variables, "Timer", 2),
					Owner = user.Account.Id, Theme = -1, Variables = variables, Creator = user
				};
				object pcs;
				if (variables.TryGetValue("pcs", out pcs) && pcs != null)
					room.Pcs = pcs.ToString();
				// A seat that is neither a human's nor replaceable is an AI's.
				string[] config = room.Pcs.Split(',');
				for (int i = 0; i < 4; i++)
					room.Seats.Add(config.Length == 8 && config[i] == "0" && config[i + 4] == "0" ? new Seat { Ai = true, Name = "AI " + (i + 1) } : null);
				server.Rooms.Add(room);
				SyncRooms();
				foreach (Session other in sessions.Where(s => s.User != null))
					other.Client.ReceiveRoomAdded(Snapshot(room, false));
				MoveTo(user, room, 1);
			}
		}

		public void SetUserVariables(Session session, Hashtable variables)
		{
			lock (server.Sync)
			{
				Dictionary<string, object> changed = new Dictionary<string, object>();
				foreach (DictionaryEntry entry in variables)
					changed[entry.Key.ToString()] = entry.Value;
				server.Record("sfs set_user_variables " + StandInServer.Json(changed));
				if (session.User != null)
					ChangeUserVariables(session.User, session.User.Room, changed);
			}
		}

		// A user's variables change; the clients in its room hear of it.
		private void ChangeUserVariables(ZoneUser user, ZoneRoom room, Dictionary<string, object> changed)
		{
			foreach (KeyValuePair<string, object> pair in changed)
			{
				if (pair.Value == null)
					user.Vars.Remove(pair.Key);
				else
					user.Vars[pair.Key] = pair.Value;
			}
			if (room == null)
				return;
			Hashtable table = new Hashtable();
			foreach (KeyValuePair<string, object> pair in changed)
				table[pair.Key] = pair.Value;
			foreach (ZoneUser client in ClientsIn(room))
				client.Session.Client.ReceiveUserVariables(user.Id, table);
		}

		// Moves a user to a room (0: watching a game room, or in the lobby), as SmartFox does when a user joins one.
		private void MoveTo(ZoneUser user, ZoneRoom room, int seat)
		{
			if (user.Room != null)
				Leave(user);
			user.Room = room;
			user.Seat = seat;
			if (!room.IsLobby)
			{
				if (seat > 0)
					room.SeatUsers[seat - 1] = user;
				else
					room.Watchers.Add(user);
			}
			foreach (ZoneUser other in ClientsIn(room).Where(u => u != user))
				other.Session.Client.ReceiveUserEnterRoom(room.Id, Snapshot(user));
			if (user.Session != null)
				user.Session.Client.ReceiveJoinRoom(Snapshot(room, true));
			if (!room.IsLobby)
			{
				RoomChanged(room);
				if (user.Session != null)
					user.Session.Client.ReceiveExtension(StandInServer.Json(TableState(room, user)), "json", server.TableStateDelay);
			}
		}

		private void Leave(ZoneUser user)
		{
			ZoneRoom room = user.Room;
			if (room == null)
				return;
			user.Room = null;
			if (!room.IsLobby)
			{
				for (int i = 0; i < 4; i++)
					if (room.SeatUsers[i] == user)
						room.SeatUsers[i] = null;
				room.Watchers.Remove(user);
			}
			foreach (ZoneUser other in ClientsIn(room))
				other.Session.Client.ReceiveUserLeaveRoom(room.Id, user.Id, user.Name);
			if (room.IsLobby)
				return;
			if (room.Creator != null && !ClientsIn(room).Any())
			{
				// A room a client created goes when its last client leaves.
				server.Rooms.Remove(room);
				foreach (Session session in sessions.Where(s => s.User != null))
					session.Client.ReceiveRoomDeleted(room.Id);
			}
			else
				RoomChanged(room);
		}

		// ---- extension commands ----

		public void Extension(Session session, string message)
		{
			lock (server.Sync)
			{
				using (JsonDocument document = JsonDocument.Parse(message))
				{
					JsonElement body = document.RootElement.GetProperty("b");
					string cmd = body.GetProperty("c").GetString();
					int roomId = body.GetProperty("r").GetInt32();
					JsonElement p = body.GetProperty("p");
					server.Record("sfs xt " + cmd + " " + p.GetRawText() + (roomId > 0 ? " room " + roomId : string.Empty));
					ZoneUser user = session.User;
					if (user == null)
						return;
					SyncRooms();
					switch (cmd)
					{
						case "rooms_info":
							Dictionary<string, object> rooms = new Dictionary<string, object>();
							foreach (ZoneRoom room in server.Rooms)
								rooms[room.Name] = RoomInfo(room);
							session.Client.ReceiveExtension(StandInServer.Json(Obj("_cmd", "rooms_info", "roomInfoObj", rooms)), "json", server.RoomsInfoDelay);
							break;
						case "set_seat":
							SetSeat(user, server.Rooms.FirstOrDefault(r => r.Id == roomId), Int(p, "seat", 0), Str(p, "roompwd"));
							break;
						case "switch_user":
							SwitchSeat(user, Int(p, "seat", 0));
							break;
						case "rs":
							Dictionary<string, object> rs = Obj("_cmd", "rs");
							AddSubscription(rs, user.Account);
							Answer(session, rs);
							break;
						case "rc":
							int cardBack = ActiveCardBack(user.Account);
							ChangeUserVariables(user, user.Room, Obj("c", cardBack != -1 ? (object)cardBack : null));
							break;
						case "notify_gift":
							NotifyGift(user, Int(p, "item_id", 0), p);
							break;
					}
				}
			}
		}

		private void SetSeat(ZoneUser user, ZoneRoom room, int seat, string password)
		{
			string error = null;
			if (room == null)
				error = "room_not_found";
			else if (room.Password != string.Empty && password != room.Password)
			{
				Answer(user.Session, Obj("_cmd", "wrong_password"));
				return;
			}
			else if (room.Kicked.Contains(user.Account.Id))
				error = "you_have_been_kicked";
			else if (seat >= 1 && seat <= 4 && StandInServer.RankNumber(user.Account.Rank) < room.Rank)
				error = "rank_too_low";
			else if (seat >= 1 && seat <= 4 && Occupant(room, seat) != null && Occupant(room, seat) != user)
				error = "seat_is_already_taken";
			else if (seat < 0 || seat > 4)
				error = "wrong_seat";
			if (error != null)
			{
				Answer(user.Session, Obj("_cmd", "set_seat_done", "error", error));
				return;
			}
			MoveTo(user, room, seat);
		}

		// "Sit here" (1 to 4) or watch (0, -1) in the room the user is in: swsd, then the table again.
		private void SwitchSeat(ZoneUser user, int seat)
		{
			ZoneRoom room = user.Room;
			if (room == null || room.IsLobby)
				return;
			if (seat >= 1 && seat <= 4 && Occupant(room, seat) != null && Occupant(room, seat) != user)
			{
				Answer(user.Session, Obj("_cmd", "swsd", "error", "seat_is_already_taken"));
				return;
			}
			for (int i = 0; i < 4; i++)
				if (room.SeatUsers[i] == user)
					room.SeatUsers[i] = null;
			room.Watchers.Remove(user);
			user.Seat = Math.Max(0, seat);
			if (user.Seat > 0)
				room.SeatUsers[user.Seat - 1] = user;
			else
				room.Watchers.Add(user);
			Answer(user.Session, Obj("_cmd", "swsd", "seat", user.Seat));
			Answer(user.Session, TableState(room, user));
			RoomChanged(room);
		}

		// The gift goes into the recipients' "g" variables and flies to everyone in the room ("str" protocol).
		private void NotifyGift(ZoneUser sender, int itemId, JsonElement p)
		{
			ZoneRoom room = sender.Room;
			if (room == null)
				return;
			StoreItem item = server.FindItem(itemId);
			long expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + (item != null ? item.Duration : 0);
			List<int> recipients = new List<int>();
			JsonElement list;
			if (p.TryGetProperty("recipients", out list) && list.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement id in list.EnumerateArray())
				{
					ZoneUser recipient = UsersIn(room).FirstOrDefault(u => u.Name == id.ToString());
					if (recipient == null)
						continue;
					recipients.Add(recipient.Id);
					object had;
					string gifts = recipient.Vars.TryGetValue("g", out had) ? had.ToString().Trim('[', ']') : string.Empty;
					List<string> entries = gifts.Split(new[] { "],[" }, StringSplitOptions.RemoveEmptyEntries).ToList();
					entries.Add(itemId + "," + expires);
					ChangeUserVariables(recipient, room, Obj("g", "[[" + string.Join("],[", entries.Skip(Math.Max(0, entries.Count - 3))) + "]]"));
				}
			}
			string gift = StandInServer.Json(Obj("_cmd", "gift", "item_id", itemId, "sender", sender.Id, "recipients", recipients));
			foreach (ZoneUser client in ClientsIn(room))
				client.Session.Client.ReceiveExtension(gift, "str", 0);
		}

		// ---- what others push ----

		public void Push(string data, string type)
		{
			foreach (Session session in sessions.Where(s => s.User != null))
				session.Client.ReceiveExtension(data, type, 0);
		}

		public void RoomChanged(ZoneRoom room)
		{
			SyncRooms();
			Hashtable variables = new Hashtable();
			foreach (KeyValuePair<string, object> pair in RoomVariables(room))
				variables[pair.Key] = pair.Value;
			foreach (Session session in sessions.Where(s => s.User != null))
				session.Client.ReceiveRoomVariables(room.Id, variables);
			Dictionary<string, object> info = Obj("_cmd", "room_info", "gn", room.Name);
			foreach (KeyValuePair<string, object> pair in RoomInfo(room))
				info[pair.Key] = pair.Value;
			string scores = StandInServer.Json(Obj("_cmd", "gUS", "a", server.Rooms.Select(r => new[] { r.Id, r.Team1Score, r.Team2Score }).ToList()));
			foreach (ZoneUser user in ClientsIn(lobby))
			{
				user.Session.Client.ReceiveExtension(StandInServer.Json(info), "json", 0);
				user.Session.Client.ReceiveExtension(scores, "json", 0);
			}
		}

		public void PublicMessage(string sender, string message)
		{
			SyncRooms();
			foreach (ZoneRoom room in AllRooms())
			{
				ZoneUser user = UsersIn(room).FirstOrDefault(u => u.DisplayName == sender || u.Name == sender);
				if (user == null)
					continue;
				foreach (ZoneUser client in ClientsIn(room))
					client.Session.Client.ReceivePublicMessage(room.Id, user.Id, message);
				return;
			}
		}

		// ---- the rooms' state as the client reads it ----

		// Ids for rooms added to the data, four seats each, and users for the stand-in players.
		private void SyncRooms()
		{
			foreach (ZoneRoom room in server.Rooms)
			{
				if (room.Id <= LobbyId || server.Rooms.Count(r => r.Id == room.Id) > 1)
					room.Id = Math.Max(LobbyId, server.Rooms.Max(r => r.Id)) + 1;
				while (room.Seats.Count < 4)
					room.Seats.Add(null);
				if (room.Kicked == null)
					room.Kicked = new List<int>();
				if (room.Password == null)
					room.Password = string.Empty;
			}
		}

		private IEnumerable<ZoneRoom> AllRooms()
		{
			return new[] { lobby }.Concat(server.Rooms);
		}

		// A stand-in player's user id is its id in the data (clients get ids from 1 up).
		private ZoneUser Player(Seat seat)
		{
			ZoneUser user;
			if (!players.TryGetValue(seat, out user))
			{
				user = new ZoneUser { Id = seat.Id != 0 ? seat.Id : 100000 + players.Count, Name = seat.Id.ToString() };
				players[seat] = user;
			}
			user.Vars["n"] = seat.Name;
			user.Vars["score"] = seat.Points * 100;
			user.Vars["badge"] = seat.Rank;
			user.Vars["rank"] = 0;
			user.Vars["isMod"] = 0;
			if (seat.HasAvatar)
				user.Vars["ha"] = 1;
			if (seat.Facebook != null)
			{
				user.Vars["fbP"] = 1;
				user.Vars["fb"] = seat.Facebook;
			}
			return user;
		}

		// Who sits on a seat (1 to 4): a client, a stand-in player, or null (free or an AI's).
		private ZoneUser Occupant(ZoneRoom room, int seat)
		{
			if (room.SeatUsers[seat - 1] != null)
				return room.SeatUsers[seat - 1];
			Seat data = room.Seats[seat - 1];
			return data != null && !data.Ai ? Player(data) : null;
		}

		private IEnumerable<ZoneUser> UsersIn(ZoneRoom room)
		{
			if (room.IsLobby)
				return sessions.Where(s => s.User != null && s.User.Room == room).Select(s => s.User).ToList();
			List<ZoneUser> users = new List<ZoneUser>();
			for (int seat = 1; seat <= 4; seat++)
				if (Occupant(room, seat) != null)
					users.Add(Occupant(room, seat));
			users.AddRange(room.Watchers);
			return users;
		}

		private IEnumerable<ZoneUser> ClientsIn(ZoneRoom room)
		{
			return UsersIn(room).Where(u => u.Session != null).ToList();
		}

		private ZoneUser Owner(ZoneRoom room)
		{
			if (room.Creator != null)
				return room.Creator;
			foreach (ZoneUser user in UsersIn(room))
				if (user.Name == room.Owner.ToString())
					return user;
			return sessions.Select(s => s.User).FirstOrDefault(u => u != null && u.Account.Id == room.Owner);
		}

		private string OwnerName(ZoneRoom room)
		{
			ZoneUser owner = Owner(room);
			if (owner != null)
				return owner.DisplayName;
			Account account = server.Accounts.FirstOrDefault(a => a.Id == room.Owner);
			return account != null ? account.Name : string.Empty;
		}

		private Dictionary<string, object> RoomVariables(ZoneRoom room)
		{
			Dictionary<string, object> variables = new Dictionary<string, object>();
			if (room.IsLobby)
				return variables;
			foreach (KeyValuePair<string, object> pair in room.Variables)
				variables[pair.Key] = pair.Value;
			ZoneUser owner = Owner(room);
			variables["r"] = room.Rank;
			variables["pcs"] = room.Pcs;
			variables["p"] = (room.Cheating ? 1 : 0) | (room.Friendly ? 2 : 0);
			variables["Timer"] = room.Speed;
			variables["Team1Score"] = room.Team1Score;
			variables["Team2Score"] = room.Team2Score;
			variables["ROIdServer"] = owner != null ? owner.Id : -1;
			return variables;
		}

		// A room of rooms_info / room_info, as RoomData reads it.
		private Dictionary<string, object> RoomInfo(ZoneRoom room)
		{
			int free = 0, ranks = 0, factor = 1;
			List<string> names = new List<string>();
			for (int seat = 1; seat <= 4; seat++, factor *= 10)
			{
				ZoneUser user = Occupant(room, seat);
				if (user == null)
				{
					free |= 1 << (seat - 1);
					names.Add(string.Empty);
					continue;
				}
				ranks += factor * Math.Max(1, StandInServer.RankNumber(user.Vars["badge"].ToString()));
				names.Add(user.DisplayName);
			}
			Dictionary<string, object> info = Obj("fpl", free, "pri", ranks,
				"gp", (room.Cheating ? 1 : 0) | (room.Friendly ? 2 : 0) | (room.Password != string.Empty ? 4 : 0),
				"t", room.Speed, "ron", OwnerName(room), "pna", names);
			if (room.Theme != -1)
				info["b"] = room.Theme;
			return info;
		}

		// The first table state for a user who sits down or watches: who sits where, the scores, no cards yet.
		private Dictionary<string, object> TableState(ZoneRoom room, ZoneUser user)
		{
			Dictionary<string, object> state = Obj("_cmd", "d", "gs", false, "mover", 0, "gp", (room.Cheating ? 1 : 0) | (room.Friendly ? 2 : 0),
				"t1s", room.Team1Score, "t2s", room.Team2Score, "spectator", user.Seat == 0);
			for (int seat = 1; seat <= 4; seat++)
			{
				ZoneUser occupant = Occupant(room, seat);
				if (occupant != null)
				{
					state["p" + seat + "i"] = occupant.Id;
					state["p" + seat + "n"] = occupant.DisplayName;
					state["p" + seat + "status"] = "waiting";
				}
				else if (room.Seats[seat - 1] != null && room.Seats[seat - 1].Ai)
				{
					state["p" + seat + "i"] = "AI" + (seat - 1);
					state["p" + seat + "status"] = "waiting";
				}
			}
			return state;
		}

		private ClientRoom Snapshot(ZoneRoom room, bool withUsers)
		{
			Hashtable variables = new Hashtable();
			foreach (KeyValuePair<string, object> pair in RoomVariables(room))
				variables[pair.Key] = pair.Value;
			ClientRoom snapshot = new ClientRoom(room.Id, room.Name, !room.IsLobby, room.Password != string.Empty, variables);
			if (withUsers)
				foreach (ZoneUser user in UsersIn(room))
					snapshot.AddUser(Snapshot(user));
			return snapshot;
		}

		private static ClientUser Snapshot(ZoneUser user)
		{
			Hashtable variables = new Hashtable();
			foreach (KeyValuePair<string, object> pair in user.Vars)
				variables[pair.Key] = pair.Value;
			return new ClientUser(user.Id, user.Name, variables);
		}

		// ---- helpers ----

		private static void Answer(Session session, Dictionary<string, object> message)
		{
			session.Client.ReceiveExtension(StandInServer.Json(message), "json", 0);
		}

		internal static Dictionary<string, object> Obj(params object[] pairs)
		{
			Dictionary<string, object> o = new Dictionary<string, object>();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				o[(string)pairs[i]] = pairs[i + 1];
			return o;
		}

		private static int IntOf(Dictionary<string, object> values, string key, int fallback)
		{
			object value;
			int number;
			return values.TryGetValue(key, out value) && value != null && int.TryParse(value.ToString(), out number) ? number : fallback;
		}

		private static int Int(JsonElement p, string key, int fallback)
		{
			JsonElement value;
			int number;
			if (!p.TryGetProperty(key, out value))
				return fallback;
			if (value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out number))
				return number;
			return value.ValueKind == JsonValueKind.String && int.TryParse(value.GetString(), out number) ? number : fallback;
		}

		private static string Str(JsonElement p, string key)
		{
			JsonElement value;
			return p.TryGetProperty(key, out value) ? (value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString()) : string.Empty;
		}
	}
}
