// Stand-in for the SmartFoxServer 1.x .NET client's SFSEvent: the static delegate fields that ProcessEventQueue raises.
using System.Collections;
using SmartFoxClientAPI.Data;

namespace SmartFoxClientAPI
{
	public class SFSEvent
	{
		public delegate void OnExtensionResponseDelegate(object dataObj, string type);
		public delegate void OnConnectionDelegate(bool success, string error);
		public delegate void OnConnectionLostDelegate();
		public delegate void OnLogoutDelegate();
		public delegate void OnDebugMessageDelegate(string message);
		public delegate void OnJoinRoomDelegate(Room room);
		public delegate void OnJoinRoomErrorDelegate(string error);
		public delegate void OnCreateRoomErrorDelegate(string error);
		public delegate void OnRoomListUpdateDelegate(Hashtable roomList);
		public delegate void OnRoomDeletedDelegate(Room room);
		public delegate void OnRoomAddedDelegate(Room room);
		public delegate void OnUserEnterRoomDelegate(int roomId, User user);
		public delegate void OnUserLeaveRoomDelegate(int roomId, int userId, string userName);
		public delegate void OnUserVariablesUpdateDelegate(User user, Hashtable changedVars);
		public delegate void OnPublicMessageDelegate(string message, User sender, int roomId);
		public delegate void OnPlayerSwitchedDelegate(bool success, int newId, Room room);
		public delegate void OnRoundTripResponseDelegate(int elapsed);

		public static OnExtensionResponseDelegate onExtensionResponse;
		public static OnConnectionDelegate onConnection;
		public static OnConnectionLostDelegate onConnectionLost;
		public static OnLogoutDelegate onLogout;
		public static OnDebugMessageDelegate onDebugMessage;
		public static OnJoinRoomDelegate onJoinRoom;
		public static OnJoinRoomErrorDelegate onJoinRoomError;
		public static OnCreateRoomErrorDelegate onCreateRoomError;
		public static OnRoomListUpdateDelegate onRoomListUpdate;
		public static OnRoomDeletedDelegate onRoomDeleted;
		public static OnRoomAddedDelegate onRoomAdded;
		public static OnUserEnterRoomDelegate onUserEnterRoom;
		public static OnUserLeaveRoomDelegate onUserLeaveRoom;
		public static OnUserVariablesUpdateDelegate onUserVariablesUpdate;
		public static OnPublicMessageDelegate onPublicMessage;
		public static OnPlayerSwitchedDelegate onPlayerSwitched;
		public static OnRoundTripResponseDelegate onRoundTripResponse;

		// Stand-in only: a fresh start of the program (the stand-in server calls it when it starts), so handlers that
		// objects of an earlier run registered are not called any more.
		public static void Reset()
		{
			onExtensionResponse = null;
			onConnection = null;
			onConnectionLost = null;
			onLogout = null;
			onDebugMessage = null;
			onJoinRoom = null;
			onJoinRoomError = null;
			onCreateRoomError = null;
			onRoomListUpdate = null;
			onRoomDeleted = null;
			onRoomAdded = null;
			onUserEnterRoom = null;
			onUserLeaveRoom = null;
			onUserVariablesUpdate = null;
			onPublicMessage = null;
			onPlayerSwitched = null;
			onRoundTripResponse = null;
			// Also forgets the clients of the earlier run, so their queued events no longer count
			// as work that keeps the host running frames.
			SmartFoxClient.ForgetClients();
		}
	}
}
