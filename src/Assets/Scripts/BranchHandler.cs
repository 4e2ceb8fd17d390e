using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;
using UnityEngine;
/// <summary>
/// This class is a singleton object that gets created when the app starts 
/// on start it initializes the branch SDK singleton
/// it has Callback methods for the initiated session do deal with session results, & Referral handling
/// </summary>

public class BranchHandler: Singleton<BranchHandler> 
{
	/// <summary>
	/// Test over GUI variables
	/// </summary>
	public BranchUniversalObject latestUO;
	public Dictionary<string, object> latestD;


	void Awake()
	{
		//won't destroy on load
		DontDestroyOnLoad ( this.gameObject );
	}

	void OnApplicationQuit()
	{
	}


	void Start()
	{
		/// Inizilite Branch Session
		/// we are using the CallbackWithParams in this example.
		/// If you are using the newer objects based system for your
		/// content then use this:
		/// 				Branch.initSession (CallbackWithBranchUniversalObject);
		Branch.initSession (CallbackWithParams); //Using Branch Params Callback method
	}

	public void CallbackWithBranchUniversalObject (BranchUniversalObject universalObject, BranchLinkProperties linkProperties, string error) {
		if (error != null) {
			Debug.LogError("Branch Error: " + error);
		} else {
				Debug.Log("___# Branch initialization completed: ");
				Debug.Log("_## Universal Object: " + universalObject.ToJsonString());
				Debug.Log("_## Link Properties: " + linkProperties.ToJsonString());

				//latestUO is used in displaying on gui the context of the link
				latestUO = universalObject;

				proccessReferralLink(universalObject);

				proccessJoinRoomLink(universalObject);
		}
	}

	public void CallbackWithParams (Dictionary<string, object> parameters, string error) {

		if (error != null) {
			Debug.Log("Branch Error: params " + error);
		} else {

			Debug.Log("Branch initialization completed: params");
			foreach (string key in parameters.Keys) { 
				Debug.Log(key + " : " + (key == "password" ? "***" : parameters[key].ToString()));
			}

			//latestD is used in displaying on gui the context of the link
			latestD = parameters;

			proccessReferralLink(parameters);

			proccessJoinRoomLink(parameters);
		}
	}

	/*
	 * Call either function to process referral, the varible signifying the referral is in custom_metadata and its name is "UserAReferralId"
	 */
	public void proccessReferralLink(BranchUniversalObject buo)
	{
		if(buo.metadata.ContainsKey("linkType"))
		{
			if(buo.metadata["linkType"] == "ReferralWithReward"){
				Debug.Log("___###___ Opening a referral link with: \nuser A Identity: "+buo.metadata["ReferringUserAName"] + "\n referral string token: "+ buo.metadata["UserAReferralId"]);


				PlayerPrefs.SetString("UserBReferralId",buo.metadata["UserAReferralId"]);
				PlayerPrefs.SetString("ReferringUserAName",buo.metadata["ReferringUserAName"]);

			}else{
				Debug.Log("_X_# the link type is not <ReferralWithReward> it is <"+buo.metadata["linkType"]+">");
			}
		}else{
			Debug.Log("_X_# the link has no linkType");
		}
	}

	/*
	 * Function used if we are using the CallbackWithParams Callable
	 */
	public void proccessReferralLink(Dictionary<string, object> parameters)
	{
		if(parameters.ContainsKey("linkType"))
		{
			if(parameters["linkType"].ToString() == "ReferralWithReward"){
				Debug.Log("___###___ Opening a referral link with: params \nuser A Identity: "+parameters["ReferringUserAName"].ToString () + "\n referral string token: "+ parameters["UserAReferralId"].ToString ());


				PlayerPrefs.SetString("UserBReferralId",parameters["UserAReferralId"].ToString ());
				PlayerPrefs.SetString("ReferringUserAName",parameters["ReferringUserAName"].ToString ());

			}else{
				Debug.Log("_X_# the link type is not <ReferralWithReward> it is params <"+parameters["linkType"].ToString ()+">");
			}
		}else{
			Debug.Log("_X_# the link has no linkType params");
		}
	}

	/*
	 * Call either function to process a room invitation, the link type in custom_metadata is "JoinRoomInvitation"
	 */
	public void proccessJoinRoomLink(BranchUniversalObject buo)
	{
		if(buo.metadata.ContainsKey("linkType"))
		{
			if(buo.metadata["linkType"] == "JoinRoomInvitation"){
				Debug.Log("___###___ Opening a Join link with params: \nserver id: "+buo.metadata["server"] + "\n room Number: "+ buo.metadata["roomNumber"]);

				PlayerPrefs.SetInt("last_room_id",Convert.ToInt32 (buo.metadata["roomNumber"]));
				PlayerPrefs.SetInt("last_seat_index",0);
				PlayerPrefs.SetString("last_password",buo.metadata["password"]);
				Config.SetCurrentServerId (buo.metadata["server"]);

				PlayerPrefs.SetInt("JoinThroughLink",1);
				PlayerPrefs.SetInt("PotentialDisconnecter",1);

				Config.autoConnectFromLinkInvite = true;

				if(( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "-1 Intilaizer") || (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name == "00 Fetch Servers")){

				}else{
					Singleton<SmartFox>.Instance.client.Disconnect();
					GoogleAnalyticsV4.getInstance().LogScreen("02 Login");
					UnityEngine.SceneManagement.SceneManager.LoadScene("02 Login");
				}

			}else{
				Debug.Log("_X_# the link type is not <JoinRoomInvitation> it is <"+buo.metadata["linkType"]+">");
			}
		}else{
			Debug.Log("_X_# the link has no linkType");
		}
	}

	/*
	 * Call either function to process a room invitation, the link type in custom_metadata is "JoinRoomInvitation"
	 */
	public void proccessJoinRoomLink(Dictionary<string, object> parameters)
	{
		if(parameters.ContainsKey("linkType"))
		{
			if(parameters["linkType"].ToString() == "JoinRoomInvitation"){
				Debug.Log("___###___ Opening a Join link with params: \nserver id: "+parameters["server"].ToString () + "\n room Number: "+ parameters["roomNumber"].ToString ());

				PlayerPrefs.SetInt("last_room_id",Convert.ToInt32 (parameters["roomNumber"].ToString ()));
				PlayerPrefs.SetInt("last_seat_index",0);
				PlayerPrefs.SetString("last_password",parameters["password"].ToString ());
				Config.SetCurrentServerId (parameters["server"].ToString ());

				PlayerPrefs.SetInt("JoinThroughLink",1);
				PlayerPrefs.SetInt("PotentialDisconnecter",1);

				Config.autoConnectFromLinkInvite = true;

				if(( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "-1 Intilaizer") || (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name == "00 Fetch Servers")){

				}else{
					Singleton<SmartFox>.Instance.client.Disconnect();
					GoogleAnalyticsV4.getInstance().LogScreen("02 Login");
					UnityEngine.SceneManagement.SceneManager.LoadScene("02 Login");
				}

			}else{
				Debug.Log("_X_# the link type is not <JoinRoomInvitation> it is <"+parameters["linkType"].ToString ()+">");
			}
		}else{
			Debug.Log("_X_# the link has no linkType params");
		}
	}


	//Referral Handling 

	/// <summary>
	/// Notifiying the server that the referral id has been retrieved on first launch
	/// </summary>
	/// <param name="referralId">Referral identifier.</param>
	public static void ReferralLinkRecievedConfirmation(string referralId)
	{
		string userEmail = UserInfo.Email;
		string userPassword = UserInfo.Password;

		WWWForm form = new WWWForm();
		string url = Config.GetCurrentSFS().webUrl + "/?module=report_referrer&type=json";

		form.AddField("email", userEmail);
		form.AddField("password", userPassword);
		form.AddField("referral_id",referralId);

		WWW www = new WWW(url, form);
		Singleton<BranchHandler>.Instance.StartCoroutine(WaitForReferralLinkRecievedConfirmation(www));
	}

	private static IEnumerator WaitForReferralLinkRecievedConfirmation(WWW www)
	{
		yield return www;
		UnityEngine.Debug.Log("___# WWW ReferralId confirmation response: "+ www.text);

		//check if there is no www error
		if(www.error == null)
		{
			JsonData jsonObject  = LitJson.JsonMapper.ToObject(www.text );
			//Check connection to our server , and if the referal id is valid or already existing in the database
			if(jsonObject["error_message"].ToString() == string.Empty)
			{
				Debug.Log ("___# ReferralId Has been Confirmed with the message: \n<"+ www.text+">\nReferral system stage 2 COMPLETED!\nDeleting Referral ID and Referral response Resume message...");
				PlayerPrefs.DeleteKey("UserBReferralId");
				PlayerPrefs.DeleteKey("ReferralResponseNotCompleted");
				PlayerPrefs.DeleteKey ("ReferringUserAName");
			}else{
				//server gave an error message, it decides whether to resend again
				string referralError = jsonObject["error_message"].ToString ();
				Debug.Log ("___###___ WWW ReferralId response contains error_message:\n<"+ www.text+">\nError message is bieng processed");
				ProcessReferralConfirmationError (referralError);
			}
		}else{
			Debug.Log ("___XXX___ WWW object Error: "+ www.error);
			PlayerPrefs.SetString("ReferralResponseNotCompleted",www.error);
		}
	}

	private static void ProcessReferralConfirmationError(string referralError){
		if(referralError == "internal error")
		{
			Debug.Log("___# Referral system is to be reprocessed, error message = <"+ referralError+">");
			PlayerPrefs.SetString("ReferralResponseNotCompleted",referralError);
		}else{
			Debug.Log("___# Referral system invalid, error message = <"+ referralError+">, Deleting Referral ID and resume message");
			PlayerPrefs.DeleteKey("UserBReferralId");
			PlayerPrefs.DeleteKey("ReferralResponseNotCompleted");
			PlayerPrefs.DeleteKey ("ReferringUserAName");
		}
	}

	public static void ReferralSuccessfulMessage(JsonData response)
	{
		Debug.Log ("___# ReferralSuccessfulMessage: "+ response.ToJson ());

		int newReferralsCount = 0;
		string newReferralsRewardType = string.Empty;
		int newReferralsRewardAmount = 0;

		if(response["referrals"] != null)
		{
			for(int i = 0 ; i < response["referrals"].Count; i++)
			{
				if(Convert.ToBoolean(response["referrals"][i]["is_new"].ToString ())){
					newReferralsCount += 1;
					newReferralsRewardType = REFERRAL_REWARD_TYPEMethods.Value (Convert.ToInt16(response["referrals"][i]["reward_type"].ToString()));
					newReferralsRewardAmount += Convert.ToInt32(response["referrals"][i]["amount"].ToString ());
				}
			}

			if(newReferralsCount > 0)
			{
				if(newReferralsRewardType == REFERRAL_REWARD_TYPEMethods.Value (REFERRAL_REWARD_TYPE.SUBSCRIPTION))
				{
					newReferralsRewardAmount = (newReferralsRewardAmount / (60 * 60 * 24));
				}

				PlayerPrefs.SetInt("NewReferralsCount",newReferralsCount);
				PlayerPrefs.SetString("NewReferralsRewardType",newReferralsRewardType);
				PlayerPrefs.SetInt("NewReferralsRewardAmount",newReferralsRewardAmount);
			}
		}
	}

	public static void ReferralHistoryListUpdate()
	{
		string userEmail = UserInfo.Email;
		string userPassword = UserInfo.Password;

		WWWForm form = new WWWForm();
		string url = Config.GetCurrentSFS().webUrl + "/?module=get_referral_history&type=json";

		form.AddField("email", userEmail);
		form.AddField("password", userPassword);

		WWW www = new WWW(url, form);
		Singleton<BranchHandler>.Instance.StartCoroutine(WaitForReferralHistoryListUpdate(www));
	}

	private static IEnumerator WaitForReferralHistoryListUpdate(WWW www)
	{
		yield return www;
		if(www.error == null)
			PlayerPrefs.SetString ("referralHistory", www.text);
		UnityEngine.Debug.Log ("___# Referral history: "+ www.text);
	}

	[ContextMenu ("SimulateReferralComplete")]
	public void SimulateReferralComplete()
	{
	}
}
