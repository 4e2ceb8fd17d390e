// Stand-in for the SmartFoxServer 1.x .NET client's Room, User and RoomVariable: the client's copies of what the server sent, numeric variables as double as the 1.x client parses them.
using System;
using System.Collections;
using System.Globalization;

namespace SmartFoxClientAPI.Data
{
	// What a user and a room share: an id, a name and variables.
	public abstract class Entity
	{
		private readonly int id;
		private readonly string name;
		private readonly Hashtable variables = new Hashtable();

		internal Entity(int id, string name, IDictionary variables)
		{
			this.id = id;
			this.name = name;
			SetVariables(variables);
		}

		public int GetId()
		{
			return id;
		}

		public string GetName()
		{
			return name;
		}

		// null when there is no such variable.
		public object GetVariable(string varName)
		{
			return variables[varName];
		}

		internal void SetVariables(IDictionary values)
		{
			if (values == null)
				return;
			foreach (DictionaryEntry entry in values)
				Variables.Set(variables, (string)entry.Key, entry.Value);
		}
	}

	public class User : Entity
	{
		internal User(int id, string name, IDictionary variables) : base(id, name, variables)
		{
		}
	}

	public class Room : Entity
	{
		private readonly bool isGame;
		private readonly bool isPrivate;
		private readonly Hashtable users = new Hashtable();

		internal Room(int id, string name, bool isGame, bool isPrivate, IDictionary variables) : base(id, name, variables)
		{
			this.isGame = isGame;
			this.isPrivate = isPrivate;
		}

		// false for the lobby.
		public bool IsGame()
		{
			return isGame;
		}

		// true when the room has a password.
		public bool IsPrivate()
		{
			return isPrivate;
		}

		// A user id; null when that user is not in the room.
		public User GetUser(object userId)
		{
			return (User)users[userId];
		}

		// User id -> User.
		public Hashtable GetUserList()
		{
			return users;
		}

		internal void AddUser(User user)
		{
			users[user.GetId()] = user;
		}

		internal void RemoveUser(int userId)
		{
			users.Remove(userId);
		}

		internal void ClearUsers()
		{
			users.Clear();
		}
	}

	public class RoomVariable
	{
		private readonly string name;
		private readonly object value;

		public RoomVariable(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string GetName()
		{
			return name;
		}

		public object GetValue()
		{
			return value;
		}
	}

	// Variable values as the 1.x client parses them: numbers are doubles, strings stay; null deletes.
	internal static class Variables
	{
		internal static void Set(Hashtable table, string name, object value)
		{
			if (value == null)
				table.Remove(name);
			else if (value is string)
				table[name] = value;
			else
				table[name] = Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}
	}
}
