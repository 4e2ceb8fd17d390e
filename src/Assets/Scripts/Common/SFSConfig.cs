public class SFSConfig
{
	public string id;
	public string name;

	public bool isOffline;
	public int users;
	public int maxUsers;

	/* For SFS connection */
	public string ip;
	public int port;
	public string zone;

	/* For SFS Login */
	public string defaultRoomName;

	/* For skin and non User Vars info */
	public string xtName;
	public string xtZoneName;
	public string xtScript;
	public string webUrl;

	public string autologin;
	public string autopassword;

	public bool IsOnline()
	{
		return !isOffline;
	}

	/// <summary>
	/// A server is open only while online and below capacity. users equal to maxUsers counts as
	/// full, and maxUsers 0 is never open.
	/// </summary>
	public bool IsOpen()
	{
		return IsOnline() && (users < maxUsers);
	}

	public string GetDisplayName()
	{
		return name;
	}

	public string GetUsers()
	{
		return users.ToString();
	}
}
