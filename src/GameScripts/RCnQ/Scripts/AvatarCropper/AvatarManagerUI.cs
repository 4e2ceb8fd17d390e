/*
 * Runs the avatar menu. Clicking the current avatar toggles the camera, gallery and reset buttons
 * with scale tweens. Camera and gallery open the Android chooser and show the cropper's loading
 * blocker, and the rest of the work passes to AvatarCropperUI through its chooser events. Reset
 * asks for confirmation through a separate popup. ResetAvatar then shows the placeholder texture
 * and uploads it as a JPG with this class's own submit coroutine, which updates the same stored
 * avatar data as the cropper but leaves the cropper UI alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;
using DG.Tweening;

using SimpleJSON;

public class AvatarManagerUI : MonoBehaviour
{
	public RemoveAvatarConfirmationPopup removeAvatarConfirmationPopup;

	public AvatarCropperUI avatarCropperUI;

	public Button currentAvatar;
	public Button cameraButton;
	public Button galleryButton;
	public Button resetButton;

	public GameObject photoPlaceHolder;
	public GameObject collectionObject;

	public Texture2D avatarTexturePlaceHolder;
	public Button avatarCloser; 

	/// <summary>
	/// Tracks whether the buttons are shown, so ToggleButtons knows which way to animate. Start,
	/// HideButtons and ShowButtons keep it in step with the button scales.
	/// </summary>
	private bool areButtonsShown;

	#region UI Manipulation
	public void HideButtons()
	{
		areButtonsShown = false;

		Debug.Log("Hide Buttons started");

		cameraButton.transform.DOScale(0f, 0.3f)
			.SetEase(Ease.InBack);
		galleryButton.transform.DOScale(0f, 0.3f)
			.SetEase(Ease.InBack);
		resetButton.transform.DOScale(0f, 0.3f)
			.SetEase(Ease.InBack);

		// The closer image only takes clicks while the buttons are shown.
		avatarCloser.GetComponent<Image>().raycastTarget = false;
	}

	public void ShowButtons()
	{
		areButtonsShown = true;

		Debug.Log("Show Buttons started");

		cameraButton.transform.DOScale(1f, 0.3f)
			.SetEase(Ease.OutBack);
		galleryButton.transform.DOScale(1f, 0.3f)
			.SetEase(Ease.OutBack);
		resetButton.transform.DOScale(1f, 0.3f)
			.SetEase(Ease.OutBack);

		avatarCloser.GetComponent<Image>().raycastTarget = true;
	}
	#endregion

	public void OpenCamera()
	{
		Debug.Log("Open Camera");
		// Asks the chooser to save the result as "photo.jpg", then blocks the UI until the success
		// or cancel event arrives.
		Prime31.EtceteraAndroid.promptToTakePhoto("photo.jpg");
		ShowPopupWithLoading();
	}

	public void OpenGallery()
	{
		Debug.Log("Open Gallery");
		Prime31.EtceteraAndroid.promptForPictureFromAlbum("photo.jpg");
		ShowPopupWithLoading();
	}

	public void ShowPopupWithLoading()
	{
		Debug.Log("ShowPopupWithLoading");
		avatarCropperUI.loadingBlocker.Show();
		// Adds HideLoading on the cropper, which removes it again when a cancel event fires.
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent += avatarCropperUI.HideLoading;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent += avatarCropperUI.HideLoading;
	}

	private void test(string s)
	{
		Debug.Log("TEST : " + s);
	}

	private void WebcamShot()
	{
		avatarCropperUI.WebcamShot();
	}

	public void ResetAvatarPrompt()
	{
		Debug.Log("Reset Avatar triggered!");
		// Hides the buttons first so they are not left open behind the confirmation popup.
		HideButtons();
		removeAvatarConfirmationPopup.Popup(); 
	}

	private IEnumerator WaitAndSubmitAvatar(byte[] avatar)
	{
		WWWForm form = new WWWForm();

		form.AddField("email", UserInfo.Email);
		form.AddField("password", UserInfo.Password);
		form.AddBinaryData("avatar", avatar);

		WWW www = new WWW(  
			Config.GetCurrentSFS().webUrl + "/?module=jsave_avatar&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);

		yield return www;

		if( www.error != null )
		{
			Debug.Log("___# www error has occurred!");
			ShowError(www.error);
		}
		else
		{
			JSONNode jsonResponse = JSON.Parse(www.text);
			Debug.Log("___# jsonResponse for Submit Avatar = " + (jsonResponse == null ? "null" : jsonResponse.ToString()));

			if (jsonResponse == null || jsonResponse["error"] == null) 
			{
				Debug.Log("___# Unexpected response: " + www.text);
				ShowError("Unexpected response: " + www.text);
			}
			else if (!string.IsNullOrEmpty((string)jsonResponse["error_message"])) 
			{
				Debug.Log("___# Responce with error message: " + (string)jsonResponse["error_message"]);
				ShowError((string)jsonResponse["error_message"]);
			}
			else
			{
				KUtil.TrackEvent("Avatar", "Successful", string.Empty, 0);

				// Handles the response the same way as the cropper's upload: the path is stored
				// only when it contains '?', after its quote characters are trimmed.
				if(jsonResponse["avatar_path"] != null && jsonResponse["avatar_path"] != string.Empty)
				{
					string avatarPath = jsonResponse["avatar_path"].ToString();

					if(avatarPath.IndexOf("?") != -1)
					{
						avatarPath = avatarPath.Substring(1, avatarPath.Length-2);
						Singleton<AvatarHolder>.Instance.TimeStamp = avatarPath.Substring(avatarPath.IndexOf("?"));
						avatarPath = Config.GetCurrentSFS().webUrl + "/" + avatarPath;
						PlayerPrefs.SetString("AvatarURL", avatarPath);
					}
				}

				UserInfo.HasAvatar = true;

				Menu.Instance.ShowAvatar(true);
				Debug.Log("___# New Avatar -default- has been sent to the Menu!");
			}
		}
	}

	/// <summary>
	/// Only tracks and logs, because no button or indicator of this class changes during the reset
	/// upload.
	/// </summary>
	private void ShowError(string errorMessage)
	{
		if(errorMessage == string.Empty) return;

		KUtil.TrackEvent("Avatar", errorMessage, string.Empty, 0);
		Debug.Log(errorMessage);
	}

	public void ResetAvatar()
	{
		// Reuses the current sprite's rect, so the placeholder texture must be at least that large
		// for Sprite.Create to succeed.
		Rect rect = photoPlaceHolder.GetComponent<Image>().sprite.rect;
		Vector2 pivot = photoPlaceHolder.GetComponent<Image>().sprite.pivot;
		Sprite sprite = Sprite.Create(avatarTexturePlaceHolder, rect, pivot);

		photoPlaceHolder.GetComponent<Image>().sprite = sprite;

		byte[] jpgData = avatarTexturePlaceHolder.EncodeToJPG(85);
		Debug.Log(avatarTexturePlaceHolder.name);

		StartCoroutine(WaitAndSubmitAvatar(jpgData));
	}

	private void ToggleButtons()
	{
		
		if(areButtonsShown)
			HideButtons();
		else
			ShowButtons();
	}

	// Use this for initialization
	void Start () 
	{
		// Starts the buttons at zero scale so they match areButtonsShown being false.
		cameraButton.transform.localScale = Vector3.zero;
		galleryButton.transform.localScale = Vector3.zero;
		resetButton.transform.localScale = Vector3.zero;

		areButtonsShown = false;

		currentAvatar.onClick.AddListener(ToggleButtons);
	}
}
