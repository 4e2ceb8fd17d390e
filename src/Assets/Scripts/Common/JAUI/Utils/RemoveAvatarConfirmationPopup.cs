/*
 * Confirmation panel for removing the avatar, shown and dismissed by the inherited bottom slide.
 * Yes logs an analytics event and resets the avatar through avatarManager before sliding out, and
 * No only slides out.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoveAvatarConfirmationPopup : PopupUI {

	public AvatarManagerUI avatarManager;

	public Image Blocker;

	void OnDestroy()
	{
		Destroy (this);
	}

	public void OnYesClicked(){
		Debug.Log ("Remove avatar Yes clicked");
		KUtil.TrackEvent ("RemoveAvatarConfirmationPopup", "ClickedYes","");
		avatarManager.ResetAvatar ();

		Close ();
	}

	public void OnNoClicked(){
		Debug.Log ("Remove avatar No clicked");
		Close ();
	}

	public void Close(){
		Debug.Log ("closing slide to bottom");
		SlideToBottom ();
	}

	public void Popup(){
		Debug.Log ("Poping up slide from bottom");
		SlideFromBottom ();
	}

}
