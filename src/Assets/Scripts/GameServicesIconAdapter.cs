using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  this class is an Adapter to adpat the playGames icons and settings; 
///  on Droid iOS depending on the gameServices use
///  gameCenter is not used if the platform does not support playGames like iOS, it should be on a dynamic call in #the future , something will be returning the used system
///  and this cita script will adapt it, but theres no use in dynamic loading now since its still at its primitive state
/// </summary>
public class GameServicesIconAdapter : MonoBehaviour {
	/// <summary>
	/// The ios sprite on.
	/// </summary>
	public Sprite iosSpriteOn;
	/// <summary>
	/// The ios sprite off.
	/// </summary>
	public Sprite iosSpriteOff;
	/// <summary>
	/// The slider on.
	/// </summary>
	public Sprite sliderOn;
	/// <summary>
	/// The slider off.
	/// </summary>
	public Sprite sliderOff;
	/// <summary>
	/// The play games sprite.
	/// </summary>
	public Sprite playGamesSprite;
	/// <summary>
	/// The game center button gameObject.
	/// </summary>
	public Button gameCenterIcon;
	/// <summary>
	/// The google play button gameObject.
	/// </summary>
	public Button playGamesButton;
	/// <summary>
	/// The play games icon gameObject.
	/// </summary>
	public Image playGamesIcon;
	// Use this for initialization
	void Start () {
		gameCenterIcon.gameObject.SetActive (false);

		playGamesIcon.gameObject.SetActive (true);
		playGamesButton.gameObject.SetActive (true);
		//pressing connect when logged out
		Singleton<ProgressManager>.Instance.LoggedInEvent += updateConnectGameServicesLook;
		//when logged out
		Singleton<ProgressManager>.Instance.LoggedOutEvent += updateConnectGameServicesLook;

		updateConnectGameServicesLook (Singleton<ProgressManager>.Instance.isAuthenticated());
	}

	void OnDestroy () {
		Singleton<ProgressManager>.Instance.LoggedInEvent -= updateConnectGameServicesLook;
		//when logged out
		Singleton<ProgressManager>.Instance.LoggedOutEvent -= updateConnectGameServicesLook;

	}
	[ContextMenu ("toIOS")]
	public void ToiOS(){
		Debug.Log("Putting GameCenter Icon in Settings ");
		gameCenterIcon.gameObject.SetActive (true);

		playGamesIcon.gameObject.SetActive (false);
		playGamesButton.gameObject.SetActive (false);
	}
	[ContextMenu ("toAndroid")]
	public void ToAndroid(){
		Debug.Log("Putting GooglePlayGames Icon in Settings ");
		gameCenterIcon.gameObject.SetActive (false);

		playGamesIcon.gameObject.SetActive (true);
		playGamesButton.gameObject.SetActive (true);
	}
	[ContextMenu ("login")]
	public void ToLoggedInLook(){
		playGamesButton.image.sprite = sliderOn;
	}
	[ContextMenu ("logout")]
	public void ToLoggedOutLook(){
		playGamesButton.image.sprite = sliderOff;
	}

	public void ShowLeaderboard(){
		Singleton<ProgressManager>.Instance.showLeaderboard ();
	}

	public void ConnectGameServices()
	{
		Debug.Log("Connect Button pressed");
		Singleton<ProgressManager>.Instance.Activate ();
		if (!Singleton<ProgressManager>.Instance.isAuthenticated ()) {
			Singleton<ProgressManager>.Instance.LogIn ();
		} else {
			Singleton<ProgressManager>.Instance.Logout ();
		}
	}

	void updateConnectGameServicesLook(bool hadLoggedIn)
	{
		if (hadLoggedIn) {
			ToLoggedInLook ();
		} else {
			ToLoggedOutLook ();
		}
	}

	void updateConnectGameServicesLook()
	{
		updateConnectGameServicesLook (Singleton<ProgressManager>.Instance.isAuthenticated ());
	}
}
