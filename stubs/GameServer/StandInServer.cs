// Stand-in for the game's servers (web server and SmartFox zone with its extensions), not a rebuilt one: it answers what the client waits for from a few data files, keeps the little state that needs, prints every request, and never plays Baloot.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace GameServer
{
	public class StandInServer
	{
		// The web origin that the game's local config names; the host points it at WebOrigin.
		public const string ConfigWebOrigin = "http://127.0.0.1:8399";

		// The data, as plain objects: change them before acting.
		public Settings Settings;
		public List<Account> Accounts;
		public List<ZoneRoom> Rooms;
		public StoreData Store;
		// The onboarding module's answer; "{web}" stands for WebOrigin.
		public string Onboarding;

		// Web modules that answer a server error (500, a page that is not JSON), as when the web server breaks down.
		public readonly List<string> Failing = new List<string>();

		// Every request and command it got, in order (also printed).
		public readonly List<string> Received = new List<string>();

		// Simulated seconds between joining a game room and the first table state (the table scene loads meanwhile).
		public float TableStateDelay = 0.5f;
		// Simulated seconds before the lobby's rooms_info answer arrives.
		public float RoomsInfoDelay = 0f;

		// The one lock over all of the state (the web part answers on its own thread).
		internal readonly object Sync = new object();

		private Web web;
		private Zone zone;

		public string WebOrigin
		{
			get { return web.Origin; }
		}

		// webPort 0: a free port; dataDir null: the shipped GameServer/Data beside the program (a file missing in dataDir
		// is taken from there too).
		public static StandInServer Start(int webPort, string dataDir)
		{
			StandInServer server = new StandInServer();
			server.Settings = DataFiles.Load<Settings>(dataDir, "server.json");
			if (server.Settings.Maintenance?.ShutdownIn != null)
				server.Settings.Maintenance.ShutdownDatetime = DateTime.Now.AddSeconds(server.Settings.Maintenance.ShutdownIn.Value);
			server.Accounts = DataFiles.Load<List<Account>>(dataDir, "accounts.json");
			server.Rooms = DataFiles.Load<List<ZoneRoom>>(dataDir, "rooms.json");
			server.Store = DataFiles.Load<StoreData>(dataDir, "store.json");
			server.Onboarding = DataFiles.Read(dataDir, "onboarding.json");
			SmartFoxClientAPI.SFSEvent.Reset();
			server.web = new Web(server, webPort);
			server.zone = new Zone(server);
			Engine.Log("[server] web part on " + server.WebOrigin + ", SmartFox on " +
				string.Join(", ", server.Settings.Servers.Select(s => "127.0.0.1:" + s.Port)));
			return server;
		}

		// Pushes an extension response to every logged-in client: "json", or the "str" protocol for a "gift".
		public void Send(string json)
		{
			string cmd;
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				JsonElement c;
				cmd = document.RootElement.TryGetProperty("_cmd", out c) ? c.ToString() : string.Empty;
			}
			Engine.Log("[server] sends " + json);
			lock (Sync)
				zone.Push(json, cmd == "gift" ? "str" : "json");
		}

		// Every client loses its connection (as when the server goes away).
		public void DropConnections()
		{
			Engine.Log("[server] drops every connection");
			lock (Sync)
				zone.DropAll();
		}

		// A public message from a user (stand-in player or client) by display name or id, to the clients in its room.
		public void PublicMessage(string sender, string message)
		{
			Engine.Log("[server] " + sender + " says " + message);
			lock (Sync)
				zone.PublicMessage(sender, message);
		}

		public Account FindAccount(string loginOrEmail)
		{
			lock (Sync)
				return Accounts.FirstOrDefault(a => Same(a.Login, loginOrEmail) || Same(a.Email, loginOrEmail));
		}

		public void Stop()
		{
			lock (Sync)
				zone.Stop();
			web.Stop();
			Engine.Log("[server] stopped");
		}

		internal void Record(string line)
		{
			lock (Sync)
				Received.Add(line);
			Engine.Log("[server] " + line);
		}

		internal static bool Same(string a, string b)
		{
			return !string.IsNullOrEmpty(a) && string.Equals(a.Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
		}

		internal static string Json(object value)
		{
			return JsonSerializer.Serialize(value, DataFiles.Options);
		}

		// The ranks in the order the game numbers them (KUtil.GetRankInt).
		private static readonly string[] ranks = { "new", "beginner", "intermediate", "advanced", "professional", "expert", "master", "elite", "king" };

		internal static int RankNumber(string rank)
		{
			int index = Array.FindIndex(ranks, r => Same(r, rank));
			return Math.Max(0, index);
		}

		internal static long UnixMilliseconds(DateTime time)
		{
			return new DateTimeOffset(time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Local) : time).ToUnixTimeMilliseconds();
		}

		internal StoreItem FindItem(int itemId)
		{
			return Store.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == itemId);
		}

		internal Category CategoryOf(int itemId)
		{
			return Store.Categories.FirstOrDefault(c => c.Items.Any(i => i.Id == itemId));
		}
	}
}
