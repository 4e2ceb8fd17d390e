// Stand-in for the SmartFoxServer 1.x .NET client (SmartFoxClient): Connect reaches the stand-in server endpoint registered in this process at that ip:port, and everything the client gets is queued and raised by ProcessEventQueue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using SmartFoxClientAPI.Data;
using UnityEngine;

namespace SmartFoxClientAPI
{
	// The server end of a connection, as an in-process stand-in server offers it.
	internal interface IStandInEndpoint
	{
		// null when the endpoint refuses the connection.
		IStandInSession Open(SmartFoxClient client);
	}

	// What the client asks of the server over one connection.
	internal interface IStandInSession
	{
		void Login(string zone, string name, string password);
		void GetRoomList();
		void JoinRoom(object room);
		void CreateRoom(NewRoomDescriptor room);
		// The extension message as the client serialises it: {"t":"xt","b":{"x":xtName,"c":cmd,"r":roomId,"p":{...}}}.
		void SendXtMessage(string message);
		void SetUserVariables(Hashtable variables);
		void Close();
	}

	// The endpoints that stand-in servers of this process listen on, by ip:port.
	internal static class StandInEndpoints
	{
		private static readonly Dictionary<string, IStandInEndpoint> endpoints = new Dictionary<string, IStandInEndpoint>();

		internal static void Register(string ip, int port, IStandInEndpoint endpoint)
		{
			lock (endpoints)
				endpoints[ip + ":" + port] = endpoint;
		}

		internal static void Unregister(string ip, int port, IStandInEndpoint endpoint)
		{
			lock (endpoints)
			{
				IStandInEndpoint current;
				if (endpoints.TryGetValue(ip + ":" + port, out current) && current == endpoint)
					endpoints.Remove(ip + ":" + port);
			}
		}

		internal static IStandInEndpoint Find(string ip, int port)
		{
			lock (endpoints)
			{
				IStandInEndpoint endpoint;
				return endpoints.TryGetValue(ip + ":" + port, out endpoint) ? endpoint : null;
			}
		}
	}

	public class SmartFoxClient
	{
		public bool runInQueueMode;
		public bool smartConnect = true;
		public int myUserId = -1;

		private IStandInSession session;
		private bool connected;
		private readonly Hashtable roomList = new Hashtable();
		private int activeRoomId = -1;

		private class Queued
		{
			public float due;
			public Action raise;
		}

		private readonly List<Queued> queue = new List<Queued>();
		private int lastPumpFrame;

		// The clients of this run; the host keeps running frames while one that is being pumped has events coming.
		private static readonly List<SmartFoxClient> clients = new List<SmartFoxClient>();
		private static bool pendingRegistered;

		public SmartFoxClient()
		{
			lastPumpFrame = Time.frameCount;
			lock (clients)
			{
				clients.Add(this);
				if (!pendingRegistered)
				{
					pendingRegistered = true;
					Engine.Pending.Add(AnyPending);
				}
			}
		}

		public string GetVersion()
		{
			return "1.6.6";
		}

		public string GetRawProtocolSeparator()
		{
			return "%";
		}

		// Raises the queued events that are due, in order; events raised by their handlers wait for the next call.
		public void ProcessEventQueue()
		{
			lastPumpFrame = Time.frameCount;
			List<Action> due = new List<Action>();
			lock (queue)
			{
				while (queue.Count > 0 && queue[0].due <= Time.time + 1e-4f)
				{
					due.Add(queue[0].raise);
					queue.RemoveAt(0);
				}
			}
			foreach (Action raise in due)
				raise();
		}

		public void Connect(string ip, int port)
		{
			if (connected)
			{
				Push(0, () => Raise(SFSEvent.onDebugMessage, "ERROR: Connect: already connected"));
				return;
			}
			IStandInEndpoint endpoint = StandInEndpoints.Find(ip, port);
			IStandInSession opened = endpoint != null ? endpoint.Open(this) : null;
			if (opened == null)
			{
				string error = "I/O Error: No connection could be made because the target machine actively refused it " + ip + ":" + port;
				Push(0, () => Raise(SFSEvent.onConnection, false, error));
				return;
			}
			session = opened;
			connected = true;
			Push(0, () => Raise(SFSEvent.onConnection, true, null));
		}

		public bool IsConnected()
		{
			return connected;
		}

		// The call reports the connection lost, and the closed socket reports it once more, as the 1.x client does
		// (Login waits for the second one before it reconnects to another server).
		public void Disconnect()
		{
			bool wasConnected = connected;
			IStandInSession closing = session;
			session = null;
			connected = false;
			ClearState();
			if (closing != null)
				closing.Close();
			Push(0, () => Raise(SFSEvent.onConnectionLost));
			if (wasConnected)
				Push(0, () => Raise(SFSEvent.onConnectionLost));
		}

		public void Login(string zone, string name, string pass)
		{
			if (Connected("Login"))
				session.Login(zone, name, pass);
		}

		public void GetRoomList()
		{
			if (Connected("GetRoomList"))
				session.GetRoomList();
		}

		// A room name; the result comes as onJoinRoom or onJoinRoomError.
		public void JoinRoom(object room)
		{
			if (!Connected("JoinRoom"))
				return;
			Room target = GetRoomByName(Convert.ToString(room));
			if (target != null && target.GetId() == activeRoomId)
			{
				Push(0, () => Raise(SFSEvent.onJoinRoomError, "You are already in this room!"));
				return;
			}
			session.JoinRoom(room);
		}

		public void CreateRoom(NewRoomDescriptor roomObj)
		{
			if (Connected("CreateRoom"))
				session.CreateRoom(roomObj);
		}

		public void SendXtMessage(string xtName, string cmd, ICollection paramObj, string type)
		{
			SendXtMessage(xtName, cmd, paramObj, type, activeRoomId);
		}

		public void SendXtMessage(string xtName, string cmd, ICollection paramObj, string type, int roomId)
		{
			if (paramObj == null)
				paramObj = new Hashtable();
			if (!Connected("SendXtMessage"))
				return;
			Hashtable body = new Hashtable { { "x", xtName }, { "c", cmd }, { "r", roomId }, { "p", paramObj } };
			session.SendXtMessage(JsonMapper.ToJson(new Hashtable { { "t", "xt" }, { "b", body } }));
		}

		public void SetUserVariables(Hashtable varList)
		{
			if (Connected("SetUserVariables"))
				session.SetUserVariables(varList);
		}

		// onRoundTripResponse gets the simulated milliseconds until the answer is raised.
		public void RoundTripBench()
		{
			if (!Connected("RoundTripBench"))
				return;
			float sent = Time.realtimeSinceStartup;
			Push(0, () => Raise(SFSEvent.onRoundTripResponse, (int)Math.Round((Time.realtimeSinceStartup - sent) * 1000f)));
		}

		// null when no room is joined.
		public Room GetActiveRoom()
		{
			return (Room)roomList[activeRoomId];
		}

		public Room GetRoom(int roomId)
		{
			return (Room)roomList[roomId];
		}

		public Room GetRoomByName(string roomName)
		{
			foreach (Room room in roomList.Values)
				if (room.GetName() == roomName)
					return room;
			return null;
		}

		// ---- what the server sends (called by the stand-in server; raised by ProcessEventQueue) ----

		internal void ReceiveExtension(string data, string type, float delay)
		{
			Push(delay, () => Raise(SFSEvent.onExtensionResponse, type == "json" ? (object)JsonMapper.ToObject(data) : data, type));
		}

		// The zone's rooms, without their users; the joined room keeps its users.
		internal void ReceiveRoomList(List<Room> rooms)
		{
			Push(0, () => {
				Room active = GetActiveRoom();
				roomList.Clear();
				foreach (Room room in rooms)
				{
					if (active != null && room.GetId() == active.GetId())
					{
						foreach (User user in active.GetUserList().Values)
							room.AddUser(user);
					}
					roomList[room.GetId()] = room;
				}
				Raise(SFSEvent.onRoomListUpdate, roomList);
			});
		}

		// The joined room with its users.
		internal void ReceiveJoinRoom(Room room)
		{
			Push(0, () => {
				Room previous = GetActiveRoom();
				if (previous != null)
					previous.ClearUsers();
				roomList[room.GetId()] = room;
				activeRoomId = room.GetId();
				Raise(SFSEvent.onJoinRoom, room);
			});
		}

		internal void ReceiveJoinRoomError(string error)
		{
			Push(0, () => Raise(SFSEvent.onJoinRoomError, error));
		}

		internal void ReceiveCreateRoomError(string error)
		{
			Push(0, () => Raise(SFSEvent.onCreateRoomError, error));
		}

		internal void ReceiveRoomAdded(Room room)
		{
			Push(0, () => {
				roomList[room.GetId()] = room;
				Raise(SFSEvent.onRoomAdded, room);
			});
		}

		internal void ReceiveRoomDeleted(int roomId)
		{
			Push(0, () => {
				Room room = GetRoom(roomId);
				if (room == null)
					return;
				roomList.Remove(roomId);
				if (activeRoomId == roomId)
					activeRoomId = -1;
				Raise(SFSEvent.onRoomDeleted, room);
			});
		}

		internal void ReceiveUserEnterRoom(int roomId, User user)
		{
			Push(0, () => {
				Room room = GetRoom(roomId);
				if (room != null)
					room.AddUser(user);
				Raise(SFSEvent.onUserEnterRoom, roomId, user);
			});
		}

		internal void ReceiveUserLeaveRoom(int roomId, int userId, string userName)
		{
			Push(0, () => {
				Room room = GetRoom(roomId);
				if (room != null)
					room.RemoveUser(userId);
				Raise(SFSEvent.onUserLeaveRoom, roomId, userId, userName);
			});
		}

		// Changed variables of a user of the joined room (a null value deletes one).
		internal void ReceiveUserVariables(int userId, IDictionary changed)
		{
			Push(0, () => {
				Room room = GetActiveRoom();
				User user = room != null ? room.GetUser(userId) : null;
				if (user == null)
					return;
				user.SetVariables(changed);
				Hashtable names = new Hashtable();
				foreach (DictionaryEntry entry in changed)
					names[entry.Key] = true;
				Raise(SFSEvent.onUserVariablesUpdate, user, names);
			});
		}

		internal void ReceiveRoomVariables(int roomId, IDictionary changed)
		{
			Push(0, () => {
				Room room = GetRoom(roomId);
				if (room != null)
					room.SetVariables(changed);
			});
		}

		internal void ReceivePublicMessage(int roomId, int userId, string message)
		{
			Push(0, () => {
				Room room = GetRoom(roomId);
				User sender = room != null ? room.GetUser(userId) : null;
				Raise(SFSEvent.onPublicMessage, message, sender, roomId);
			});
		}

		// The server closed the connection.
		internal void ReceiveConnectionLost()
		{
			session = null;
			connected = false;
			Push(0, () => {
				ClearState();
				Raise(SFSEvent.onConnectionLost);
			});
		}

		// ---- helpers ----

		private bool Connected(string request)
		{
			if (connected)
				return true;
			Push(0, () => Raise(SFSEvent.onDebugMessage, "ERROR: " + request + ": not connected"));
			return false;
		}

		private void ClearState()
		{
			roomList.Clear();
			activeRoomId = -1;
			myUserId = -1;
		}

		private void Push(float delay, Action raise)
		{
			lock (queue)
				queue.Add(new Queued { due = Time.time + delay, raise = raise });
		}

		// Each handler on its own: one that throws is reported and the others still run.
		private static void Raise(Delegate handlers, params object[] args)
		{
			if (handlers == null)
				return;
			foreach (Delegate handler in handlers.GetInvocationList())
			{
				try
				{
					handler.DynamicInvoke(args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
		}

		private static bool AnyPending()
		{
			lock (clients)
			{
				foreach (SmartFoxClient client in clients)
				{
					int sincePump = Time.frameCount - client.lastPumpFrame;
					lock (client.queue)
						if (client.queue.Count > 0 && sincePump >= 0 && sincePump <= 10)
							return true;
				}
			}
			return false;
		}

		internal static void ForgetClients()
		{
			lock (clients)
				clients.Clear();
		}
	}
}
