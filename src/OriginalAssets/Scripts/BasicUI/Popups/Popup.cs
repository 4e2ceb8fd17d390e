/*
 * A single modal dialog shared through the static Instance, which Awake sets, so the static
 * helpers work only after this component has woken. ShowPopup fills the localized title, body and
 * main button text, hiding any part passed as null, then stores the action and binds it to the
 * main button. Clicking that button runs the stored action once, refreshes the score and hides the
 * dialog; the cancel button just hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using DG.Tweening;

public class Popup : MonoBehaviour {
	
	public static Popup Instance;
	
	public GameObject popup;
	public TextMeshProUGUI titleTMPRO;
	public TextMeshProUGUI bodyTMPRO;
	public Button firstButtonUIITEM;
	public TextMeshProUGUI firstButtonTMPRO;
	public Button cancelButtonUIITEM;

	public Image firstButtonSprite;

	[Header("Sprites")]
		public Sprite RedButton;
		public Sprite GreenButton;

	Action callback;

	protected bool isShown = false;

	public void Awake(){
		Instance = this;
		cancelButtonUIITEM.onClick.AddListener (OnCancelButtonClick);
	}

	public static void ShowBackToPlay(GameModel game)
	{
		Instance.ShowPopup(
			"Passed inactive time",
			"You have been temporary replaced by AI.",
			"Back to play",
			delegate {
				game.sendBackToGame ();
			}
		);
	}

	public static void ShowForfeitingWarning(KGame game) 
	{
		KUtil.TrackEvent ("Game", "ShowForfeitingWindowBeforeExit", string.Empty);
		Instance.ShowPopup(
			"Forfeiting Warning",
			"You will be a forfeiter if you exit.",
			"Exit Anyway",
			delegate {
				KUtil.TrackEvent ("Game", "ExitAfterShowingForfeitingWindow", string.Empty);
				game.doExitGame ();
			},
			true
		);
	}

	public static void Hide(){
		Instance.popup.SetActive (false);
		Instance.isShown = false;
	}

	public void ShowPopup(string title, string body, string buttonText, Action callback = null, bool showCancelButton = false){

		if (title == null) {
			titleTMPRO.gameObject.SetActive(false);
		} else {
			titleTMPRO.text = KUtil.Localize (title);
			titleTMPRO.gameObject.SetActive(true);
		}

		if (body == null) {
			bodyTMPRO.gameObject.SetActive(false);
		} else {
			bodyTMPRO.text = KUtil.LocalizeWithNoRTL(body);
			bodyTMPRO.gameObject.SetActive(true);
		}

		// A null buttonText hides the button and leaves the previously stored callback in place.
		if (buttonText == null) {
			firstButtonUIITEM.gameObject.SetActive(false);
		} else {
			firstButtonTMPRO.text = KUtil.Localize (buttonText);
			firstButtonUIITEM.gameObject.SetActive(true);
			SetCallback (callback);
			// Removing before adding keeps DoCallback bound just once even when ShowPopup runs
			// again before a click.
			firstButtonUIITEM.onClick.RemoveListener (DoCallback);
			firstButtonUIITEM.onClick.AddListener (DoCallback);
		}

		// With a cancel button the main button turns red and moves to x = 150; without one it is
		// green at x = 0.
		if (showCancelButton) {
			KUtil.MoveTo (firstButtonUIITEM.transform, "x", 150f);
			firstButtonSprite.sprite = RedButton;
			cancelButtonUIITEM.gameObject.SetActive (true);
		} else {
			firstButtonSprite.sprite = GreenButton;
			KUtil.MoveTo(firstButtonUIITEM.transform, "x", 0f);
			cancelButtonUIITEM.gameObject.SetActive (false);
		}

		popup.SetActive (true);
		isShown = true;
	}

	void SetCallback (Action callback){
		this.callback = callback;
	}

	private void OnCancelButtonClick(){
		Hide ();
	}

	void DoCallback(){
		// Dropping every listener makes the button inert until the next ShowPopup rebinds it, so
		// one click runs the action at most once; the score refresh below runs even when no action
		// was set.
		firstButtonUIITEM.onClick.RemoveAllListeners();

		if (callback != null) {
			callback();
		}

		Singleton<ProgressManager>.Instance.updateScore (UserInfo.Points, false);

		Hide ();
	}

	public bool IsShown()
	{
		return isShown;
	}
}
