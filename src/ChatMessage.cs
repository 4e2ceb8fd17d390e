/// <summary>
/// Holds one chat line, set only through the constructor: the message text, the sender's name and
/// the sender's database id, each returned by a getter.
/// </summary>
public class ChatMessage
{
	private string userName;
	private string userDbId;
	private string message;

	public ChatMessage(string message, string userName, string userDbId)
	{
		this.message = message;
		this.userName = userName;
		this.userDbId = userDbId;
	}

    public string GetUserName()
    {
        return userName;
    }

    public string GetUserDbId()
    {
        return userDbId;
    }

    public string GetMessage()
	{
		return message;
	}
	
}
