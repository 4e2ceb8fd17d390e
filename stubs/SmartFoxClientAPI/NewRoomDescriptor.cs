// Stand-in for the SmartFoxServer 1.x .NET client's NewRoomDescriptor (what CreateRoom asks the server for).
using System.Collections;

namespace SmartFoxClientAPI
{
	public class NewRoomDescriptor
	{
		private readonly string name;
		private readonly int maxUsers;
		private readonly bool isGame;
		private readonly ArrayList variables;
		private readonly ExtensionDescriptor extension;
		private readonly string password;

		public NewRoomDescriptor(string name, int maxUsers, bool isGame, int maxSpectators, ArrayList variables, ExtensionDescriptor extension, string password)
		{
			this.name = name;
			this.maxUsers = maxUsers;
			this.isGame = isGame;
			this.variables = variables;
			this.extension = extension;
			this.password = password ?? string.Empty;
		}

		public string GetName() { return name; }
		public int GetMaxUsers() { return maxUsers; }
		public bool IsGame() { return isGame; }
		// RoomVariable items.
		public ArrayList GetVariables() { return variables; }
		public ExtensionDescriptor GetExtension() { return extension; }
		public string GetPassword() { return password; }

		public class ExtensionDescriptor
		{
			private readonly string name;
			private readonly string script;

			public ExtensionDescriptor(string name, string script)
			{
				this.name = name;
				this.script = script;
			}

			public string GetName() { return name; }
			public string GetScript() { return script; }
		}
	}
}

// The client's request classes, which the game imports and uses none of (an empty internal class makes the namespace exist).
namespace SmartFoxClientAPI.Requests { internal static class Imported { } }
