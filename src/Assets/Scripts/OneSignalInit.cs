/*
 * Keeps one OneSignal push-notification component alive across scenes and initializes the SDK. It
 * then tags the device with the user's subscription state, points, carrier, owned aces, iOS
 * version and tester flag. After sending tags it requests the stored tags; ReceiveListenr caches
 * them and raises OnTagsReceived. Check isTagsRecieved or subscribe to OnTagsReceived before
 * calling getTags or CheckTag, since the cache is null until then. OSConditionMethods.getEnum
 * turns operator text such as ">=" into the OSCondition that CheckTag evaluates.
 */
using UnityEngine;
using System.Collections.Generic;
public class OneSignalInit : MonoBehaviour {

	public static OneSignalInit Instance;
	private Dictionary<string, object> tags;
	public event System.Action OnTagsReceived;
	private bool TagsReceived{ get; set; }

	/// <summary>
	/// Boolean tags are sent as the strings "1" and "0", so checking them with CheckTag is a plain
	/// string comparison.
	/// </summary>
	public static string FALSE = "0";
	public static string TRUE = "1";
	public const string EXPIRED = "Expired";
	public const string SUBSCRIPED = "Subscriped";
	public const string USER_POINTS = "User Points";
	public const string CarrierName = "Carrier Name";
	public const string Tester = "Tester";
	public const string iOS_VERSION = "iOS Version";
	public const string OWNED_ACES = "ACES";
	public const string SMS_SUBSCRIBED = "SMSSubscribed";


	void Awake () {
		// A second copy destroys its own GameObject and returns before assigning Instance, so
		// Instance keeps pointing at the first one.
		if (Instance != null) {
			Destroy (gameObject);
			return;
		}
		Instance = this;
		TagsReceived = false;
		DontDestroyOnLoad (gameObject);
	}

	void Start () {

		OneSignal.StartInit ("YOUR_ONESIGNAL_APP_ID","YOUR_GOOGLE_PROJECT_NUMBER")
			.HandleNotificationOpened(HandleNotification)
			.EndInit ();

		// Subscribed and Expired are independent tags; a status that is neither sends "0" to both.
		if (UserInfo.SubscriptionStatus == SubscriptionStatus.Subscribed) {
			OneSignal.SendTag (SUBSCRIPED, TRUE);
		} else {
			OneSignal.SendTag (SUBSCRIPED, FALSE);
		}

		if (UserInfo.SubscriptionStatus == SubscriptionStatus.Expired) {
			OneSignal.SendTag (EXPIRED, TRUE);
		} else {
			OneSignal.SendTag (EXPIRED, FALSE);	
		}

		// Tag values are strings, so numbers are concatenated with an empty string; CheckTag
		// parses them back with double.Parse for the ordering conditions.
		OneSignal.SendTag (USER_POINTS, UserInfo.Points + "");
		OneSignal.SendTag (CarrierName, CarrierProvider.GetCarrierProviderName());
		// The aces tag is re-sent on every inventory update; the handler is anonymous, so it
		// cannot be unsubscribed later.
		UserInfo.Invenotry.InventoryUpdated += delegate {
			OneSignal.SendTag (OWNED_ACES, UserInfo.Invenotry.OwnedAces + "");
		};
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// Tags only the version part of the OS string, for example "iPhone OS 9.3" becomes
			// "9.3".
			OneSignal.SendTag (iOS_VERSION, SystemInfo.operatingSystem.Replace ("iPhone OS ", ""));
		}
		if (!ServerFetcher.isLive) {
			OneSignal.SendTag (Tester, TRUE);
		}

		// Tags come back through the ReceiveListenr callback, which fills the cache and raises
		// OnTagsReceived.
		OneSignal.GetTags (new OneSignal.TagsReceived (ReceiveListenr));

	}

	private static void HandleNotification (OSNotificationOpenedResult result)
	{
	}

	/// <summary>
	/// Replaces the whole cache, marks it received, then notifies subscribers; anyone subscribing
	/// after this point gets no call and must use isTagsRecieved.
	/// </summary>
	void ReceiveListenr (Dictionary<string, object> tags) {
		this.tags = tags;
		this.TagsReceived = true;
		if(OnTagsReceived != null) {
			OnTagsReceived ();
		}
	}

	public bool isTagsRecieved () {
		return TagsReceived;
	}

	public Dictionary<string, object> getTags () {
		return tags;
	}

	/// <summary>
	/// A missing tag, a null cache, or non-numeric text for an ordering condition throws inside the
	/// try and yields false, and UNKNOWN falls to the default false. Example: "User Points" cached
	/// as "120", value "100", GREATER_THAN parses 120 &gt; 100 and returns true.
	/// </summary>
	public bool CheckTag (string tag, string value, OSCondition condition) {
		try {
			switch (condition) {
			case OSCondition.EQUAL:
				// Equality compares text, so "1.0" and "1" are not equal here.
				return tags [tag].ToString () == value;
			case OSCondition.NOT_EQUAL:
				return tags [tag].ToString () != value;
			case OSCondition.EXISTS:
				return tags.ContainsKey (tag);
			case OSCondition.DOESNT_EXITS:
				return tags.ContainsKey (tag) == false;
			case OSCondition.GREATER_THAN:
				return double.Parse (tags[tag].ToString()) > double.Parse (value);
			case OSCondition.GREATER_THAN_OR_EQUAL:
				return double.Parse (tags[tag].ToString()) >= double.Parse (value);
			case OSCondition.LESS_THAN:
				return double.Parse (tags[tag].ToString()) < double.Parse (value);
			case OSCondition.LESS_THAN_OR_EQUAL:
				return double.Parse (tags[tag].ToString()) <= double.Parse (value);
			default:
				return false;
			}
		} catch (System.Exception ex) {
			Debug.LogError ("Check your logic, & your error is: " + ex);
			return false;
		}
	}

	public enum OSCondition {EQUAL,NOT_EQUAL,GREATER_THAN,GREATER_THAN_OR_EQUAL,LESS_THAN,LESS_THAN_OR_EQUAL,EXISTS,DOESNT_EXITS,UNKNOWN}
			
	public static class OSConditionMethods
	{
		static Dictionary<string, int> stats = new Dictionary<string, int>() {
			{"==", (int) OSCondition.EQUAL},
			{"!=", (int) OSCondition.NOT_EQUAL},
			{"exist", (int) OSCondition.EXISTS},
			{"does_not_exist", (int) OSCondition.DOESNT_EXITS},
			{">", (int) OSCondition.GREATER_THAN},
			{">=", (int) OSCondition.GREATER_THAN_OR_EQUAL},
			{"<", (int) OSCondition.LESS_THAN},
			{"<=", (int) OSCondition.LESS_THAN_OR_EQUAL}
		};
		/// <summary>
		/// Any other text, including different case or spacing, gives UNKNOWN, which CheckTag
		/// treats as false.
		/// </summary>
		public static OSCondition getEnum(string stringRepresentation)
		{
			switch (stringRepresentation) {
			case "==":
				return OSCondition.EQUAL ;
			case "!=":
				return OSCondition.NOT_EQUAL ;
			case "exist":
				return OSCondition.EXISTS ;
			case "does_not_exist":
				return OSCondition.DOESNT_EXITS ;
			case ">":
				return OSCondition.GREATER_THAN ;
			case ">=":
				return OSCondition.GREATER_THAN_OR_EQUAL ;
			case "<":
				return OSCondition.LESS_THAN ;
			case "<=":
				return OSCondition.LESS_THAN_OR_EQUAL;
			default:
				return OSCondition.UNKNOWN ;
			}
		} 
	}
}
