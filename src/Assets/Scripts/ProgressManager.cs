/*
 * Wraps Google Play Games through Unity's Social API: activating the platform, logging in and out,
 * and reporting scores to one leaderboard. A score that cannot be reported, because the user is
 * not signed in or the report failed, is kept in PlayerPrefs as the highest pending value, with -1
 * meaning none. That score is uploaded after the next successful login. The player id is saved on
 * interactive login and cleared on logout, and Connect re-authenticates only when an id is saved.
 * LoggedInEvent and LoggedOutEvent notify listeners of interactive sign-in and sign-out.
 */
using GooglePlayGames;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;


/// <summary>
/// it is a singleton object that gets created when the app starts 
/// on start it initializes the Progress Manager singleton, currently it does nothing from here
/// but the Player Score Updater does use the possible still unused methods
/// </summary>

public class ProgressManager : Singleton<ProgressManager> {


	public event Action LoggedInEvent;
	public event Action LoggedOutEvent;
	private string leaderboard = "YOUR_LEADERBOARD_ID";

	/// <summary>
	/// Meant for startup: it authenticates without raising LoggedInEvent.
	/// </summary>
	public void Connect()
	{
		Activate ();
		if (!isAuthenticated ()) {
			SilentLogIn ();
		}
	}

	public void Activate()
	{
		// Checking Social.Active first keeps repeated calls from activating the platform again.
		if (Social.Active != GooglePlayGames.PlayGamesPlatform.Instance) {
			PlayGamesPlatform.Activate ();
			Debug.Log ("PlayGames Platform activated");
		} else {
			Debug.Log ("PlayGames Platform already activated");
		}

	}

	internal void IOSSilentLogin()
	{
		if  (!isAuthenticated ()) {
			
		}
	}

	public bool isAuthenticated()
	{
		return Social.localUser.authenticated;
	}

	public bool LogIn()
	{
		Social.localUser.Authenticate((bool success) => {
			if (success) {
				//upload local ranks.
				uploadLocalScore();
				//save id permenant location.
				saveLocalID(Social.localUser.id);
				if(LoggedInEvent != null)
				{
					LoggedInEvent ();
				}
			}
		});
		// The result arrives in the callback, so this return is the state at call time and may not
		// reflect this login.
		return Social.localUser.authenticated;
	}

	private bool SilentLogIn()
	{
		string currentId = loadLocalID ();
		// An empty stored id means the user logged out or never logged in interactively, so no
		// authentication is attempted.
		if(currentId != string.Empty)
		{
			Social.localUser.Authenticate((bool success) => {
				if (success) {
					uploadLocalScore();
				}
			});
		}
		return Social.localUser.authenticated;
	}

	private void uploadLocalScore()
	{
		int localScore = loadLocalScore ();
		// -1 marks that no score is pending.
		if(localScore != -1)
		{
			//reset local memory. 
			saveLocalScore(-1,false);
			updateScoreAuthenticated (localScore);
		}else
		{
			Debug.Log("No Local Score to upload");
		}
	}

	public void Logout()
	{
		GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
		if(LoggedOutEvent != null)
		{
			LoggedOutEvent ();
		}
		//deleting id saving it in local memory.
		saveLocalID ("");
	}

	public void updateScore(int points,bool isFriendly)
	{
		if(isFriendly == false)
		{
			if(Social.localUser.authenticated){
				Social.ReportScore(points, leaderboard, (bool success) => {
					if(success) {
						Debug.Log("Score updated succefully , new score = " + points );
					}
					else {
						Debug.LogError("Score updating failed");
					}
				});
			}else
			{
				// Kept locally and uploaded by uploadLocalScore after the next successful login.
				saveLocalScore(points,isFriendly);
			}
		}
		else
		{
			Debug.Log("The Room is Set to Friendly, no scores to update!");
		}
	}

	public void updateScoreAuthenticated(int points)
	{
		Social.ReportScore(points, leaderboard, (bool success) => {
			if(success) {
				Debug.Log("Score updated succefully , new score = " + points );
			}
			else {
				Debug.LogError("Score updating failed");
				saveLocalScore(points,false);
			}
		});
	}

	private void saveLocalScore (int points,bool isFriendly)
	{
		if(isFriendly == false ){
			Debug.Log("Saving scores locally " + points + " ,previous " + PlayerPrefs.GetInt("GameServicesPoints",-1));
			//save when you have reset the local memory for scores.
			if(points > PlayerPrefs.GetInt("GameServicesPoints",-1) || points == -1)
			{
				PlayerPrefs.SetInt("GameServicesPoints",points);
			}
		}else
		{
			Debug.Log("The room is set to friendly,No score will be stored localy ");
		}

	}
	private string loadLocalID ()
	{
		return PlayerPrefs.GetString ("GameServicesID",string.Empty);
	}
	private void saveLocalID (string id)
	{
		PlayerPrefs.SetString ("GameServicesID", id);
	}
	private int loadLocalScore ()
	{
		return PlayerPrefs.GetInt ("GameServicesPoints",-1);
	}
	public void showLeaderboard()
	{
		Debug.Log("Showing Leaderbaord");
		// Shows the leaderboard UI of whichever platform Social.Active currently holds.
		Social.Active.ShowLeaderboardUI ();
	}
}
