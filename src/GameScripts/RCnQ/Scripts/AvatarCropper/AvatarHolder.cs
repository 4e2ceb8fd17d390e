/*
 * Singleton holding the current avatar sprite, its URL and the timestamp query suffix that the
 * upload coroutines set from the server's avatar path.
 */
using UnityEngine;


public class AvatarHolder: Singleton<AvatarHolder> {

	private Sprite avatar;
	private string url;
	private string _timeStamp;

	public Sprite Avatar
	{
		get 
		{
			return avatar;
		}

		set 
		{
			avatar = value;
		}
	}

	public string URL
	{
		get 
		{
			return url;
		}

		set 
		{
			url = value;
		}
	}

	public string TimeStamp{
		get
		{
			return _timeStamp;
		}

		set
		{
			_timeStamp = value;
		}
	}
}
