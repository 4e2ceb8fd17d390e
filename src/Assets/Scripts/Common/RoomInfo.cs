using System;

/// <summary>
/// A standalone copy of room settings taken at construction. Later changes to the RoomData are not
/// reflected here.
/// </summary>
public class RoomInfo
{
	/** The full name of this room.*/
	private String name;

	/** The unique ID of the room inside the Zone that it belongs.*/
	private String id;

	/** Sets whether the room cannot be joined.*/
	private bool locked;

	/** Sets whether the room is a cheating one.*/
	private bool cheating;

	/** Sets whether the room is a practise one.*/
	private bool friendly;

	/** Sets the timout of the room.*/
	private int timeout;

    /// <summary>
    /// Leaves name and id null, every flag false and timeout 0.
    /// </summary>
    public RoomInfo()
    {

    }

    /// <summary>
    /// The numeric room id is stored as text, and the flags are decoded from the RoomData bit mask
    /// at this moment.
    /// </summary>
    public RoomInfo(RoomData roomData)
    {
        SetId(roomData.id.ToString());
        SetName(roomData.name);
        SetCheating(roomData.isCheating());
        SetFriendly(roomData.isFriendly());
        SetLocked(roomData.isLocked());
        SetTimeout(roomData.playingTimeoutInterval);
    }

	/** Gets the name of this room.*/
	public String GetName()
	{
		return name;
	}

	/** Sets the name of this room.*/
    public void SetName(String name)
	{
		this.name = name;
	}

	/** Gets the id of this room in the Zone.*/
	public String GetId()
	{
		return id;
	}

	/** Sets the id of this room in the Zone.*/
	public void SetId(String id)
	{
		this.id = id;
	}

	/** Gets whether not new user can not join this room.*/
	public bool IsLocked()
	{
		return locked;
	}

	/** Sets whether not new user can not join this room.*/
	public void SetLocked(bool locked)
	{
		this.locked = locked;
	}

	/** Gets whether not this room is a cheating one.*/
	public bool IsCheating()
	{
		return cheating;
	}

	/** Sets whether not this room is a cheating one.*/
	public void SetCheating(bool cheating)
	{
		this.cheating = cheating;
	}

	/** Gets whether not this room is a practice one.*/
	public bool IsFriendly()
	{
		return friendly;
	}

	/** Sets whether not this room is a practice one.*/
	public void SetFriendly(bool friendly)
	{
		this.friendly = friendly;
	}

	/** Gets the timeout of the room.*/
	public int GetTimeout()
	{
		return timeout;
	}

	/** Sets the timeout of the room.*/
	public void SetTimeout(int timeout)
	{
		this.timeout = timeout;
	} 

}
