/*
 * Lets the player pick a photo with the Android camera or album chooser, zoom it with a pinch,
 * crop a square and upload it as the new avatar. InitAvatarCropper subscribes Popup to the chooser
 * success events and HideLoading to the cancel events, so a picked path arrives in Popup. Popup
 * loads the texture, and addImage shows it with a pinch recognizer. Crop cuts the visible square
 * from sourceTex and starts WaitAndSubmitAvatar, which posts the JPG and, on success, updates
 * stored avatar data and calls Close. The shared fields texture, sourceTex, ratio and www carry
 * state between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using DG.Tweening;
using SimpleJSON;

public class AvatarCropperUI : PopupUI
{
	public RawImage userImage;
	public Button saveButton;
	public Button cancelButton;
	public GameObject loadingIndicator;
	public PopupUI loadingBlocker;

	/// <summary>
	/// Holds the image loaded in Popup (or set by textureLoaded) until addImage puts it on
	/// userImage.
	/// </summary>
	private Texture2D texture;
	/// <summary>
	/// Full-resolution image that Crop reads pixels from, set by addImage or WebcamShot.
	/// </summary>
	private Texture2D sourceTex;
	private Texture2D destTex;

	/// <summary>
	/// Smallest allowed scale, worked out in addImage; the pinch handler clamps the zoom to the
	/// range from this value up to 2.
	/// </summary>
	private float ratio = 1f;

	private TKPinchRecognizer recognizer;

	/// <summary>
	/// Kept as a field so Close can dispose an upload that is still running.
	/// </summary>
	private WWW www;

	private Texture2D del{get;set;}

	#region UI UX

	public void ShowPopupWithLoading()
	{
		loadingBlocker.Show();
		// Each += adds another handler entry and each -= in HideLoading removes one, so a cancel
		// event both hides the blocker and undoes this subscription.
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent += HideLoading;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent += HideLoading;
	}

	public void HideLoading()
	{
		loadingBlocker.HidePopup();
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent -= HideLoading;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent -= HideLoading;
	}

	#endregion

	public void Popup(string path)
	{
		loadingBlocker.HidePopup();

		Show();

		// Scales the image file at the path by half before it is read into a texture.
		Prime31.EtceteraAndroid.scaleImageAtPath(path, 0.5f);
		texture = Prime31.EtceteraAndroid.textureFromFileAtPath(path);
        Debug.Log("Texture taken from path ");
		addImage(path);
	}

	public void textureLoaded( Texture2D LoadedTexture )
	{
		texture = LoadedTexture;
	}

	public void textureLoadFailed( string error )
	{
		Debug.Log( "-- textureLoadFailed --" );
		Debug.Log( "textureLoadFailed: " + error );
	}


	private void addImage(string path)
	{
		userImage.texture = texture;
		sourceTex = userImage.texture as Texture2D;
		userImage.SetNativeSize();

		// Picks the shorter side so that side becomes 250 units on screen. For a 1000x500 image
		// the ratio is 2, so ratio = 250/500 = 0.5.
		if((float) sourceTex.width /(float) sourceTex.height >= 1f)
			ratio = 250f/sourceTex.height;
		else if((float) sourceTex.width /(float) sourceTex.height < 1f)
				ratio = 250f/sourceTex.width;

		// Starts from unit scale so the tween to ratio runs the same way on every new image.
		userImage.rectTransform.localScale = Vector3.one;
		userImage.rectTransform.DOScale(Vector3.one * ratio, 1f)
			.SetEase(Ease.OutQuart);

		recognizer = new TKPinchRecognizer();
		recognizer.gestureRecognizedEvent += ( r ) => 
		{
			RectTransform t = userImage.rectTransform;
			// Adds the pinch delta to all three axes, then clamps each axis to the range from
			// ratio to 2.
			t.localScale += Vector3.one * recognizer.deltaScale;
			userImage.rectTransform.localScale = new Vector3(
				Mathf.Clamp(userImage.rectTransform.localScale.x, ratio, 2f), 
				Mathf.Clamp(userImage.rectTransform.localScale.y, ratio, 2f),
				Mathf.Clamp(userImage.rectTransform.localScale.z, ratio, 2f)
			);

		};
		TouchKit.addGestureRecognizer(recognizer);
	}

	void Close()
	{
		HidePopup();
		TouchKit.removeAllGestureRecognizers();
		loadingIndicator.SetActive(false);
		// Puts the save button back in its usable state, which Crop changed while the upload ran.
		saveButton.GetComponent<TransparentButtonUI>().transparency = 1f;
		saveButton.GetComponent<Button>().enabled = true;
		if(!www.isDone)
			www.Dispose();
	}

	public void ResetAvatar()
	{
	}

	private void Crop()
	{
		loadingIndicator.SetActive(true);
		saveButton.GetComponent<TransparentButtonUI>().transparency = 0.49f;
		saveButton.GetComponent<TransparentButtonUI>().transparency = 0.50f;
		saveButton.GetComponent<Button>().enabled = false;
		// Crop size in source pixels is 240 units divided by the zoom. At mod 0.5 the square is
		// 480 pixels, and with the image centred posx = 1000/2 - 0 - 240 = 260 for a 1000-wide
		// source.
		float mod = userImage.rectTransform.localScale.x;
		int width = (int) (240f * (1f/mod));
		int height = (int) (240f * (1f/mod));

		int posx = Mathf.FloorToInt(
			sourceTex.width/2 - 
			userImage.rectTransform.localPosition.x * (1f/mod) 
			- width/2);

		int posy = Mathf.FloorToInt(
			sourceTex.height/2 -
			userImage.rectTransform.localPosition.y * (1f/mod) 
			- height/2);

		// Keeps the crop square inside the source so GetPixels reads no pixels outside the
		// texture.
		posx = Mathf.Clamp(posx, 0, sourceTex.width - width);
		posy = Mathf.Clamp(posy, 0, sourceTex.height - height);

		Color[] c = sourceTex.GetPixels( posx, posy, width, height );

		destTex = new Texture2D( width , height );
		destTex.SetPixels(c);
		destTex.Apply();

		// Encodes the crop as a JPG at quality 85 for upload.
		byte[] avatar = destTex.EncodeToJPG(85);


		StartCoroutine(WaitAndSubmitAvatar(avatar));
	}

	private IEnumerator WaitAndSubmitAvatar(byte[] avatar)
	{
		WWWForm form = new WWWForm();

		form.AddField("email", UserInfo.Email);
		form.AddField("password", UserInfo.Password);
		form.AddBinaryData("avatar", avatar);

		www = new WWW(  
			Config.GetCurrentSFS().webUrl + "/?module=jsave_avatar&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);

		yield return www;

		if( www.error != null )
			ShowError(www.error);
		else
		{
			JSONNode jsonResponse = JSON.Parse(www.text);
			Debug.Log("___# jsonResponse for Submit Avatar = " + (jsonResponse == null ? "null" : jsonResponse.ToString()));

			// A reply counts as valid only when it has an "error" key. A non-empty "error_message"
			// marks a failure, and anything else counts as success.
			if (jsonResponse == null || jsonResponse["error"] == null) 
			{
				ShowError("Unexpected response: " + www.text);
			}
			else if (!string.IsNullOrEmpty((string)jsonResponse["error_message"])) 
				ShowError((string)jsonResponse["error_message"]);
			else
			{
                Debug.Log("Sucessfully Submitted Avatar ");
                KUtil.TrackEvent("Avatar", "Successful", string.Empty, 0);

				if(jsonResponse["avatar_path"] != null && jsonResponse["avatar_path"] != string.Empty)
				{
					// The value comes back with its surrounding quote characters, so only paths
					// that contain '?' are trimmed of their first and last character and saved.
					// The part from '?' onward, including the '?', becomes the timestamp.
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

				Close();
			}
		}
	}

	private void ShowError(string errorMessage)
	{
		// Restores the button and indicator before the empty check, so an empty message still
		// unlocks the UI without being tracked.
		loadingIndicator.SetActive(false);
		saveButton.GetComponent<TransparentButtonUI>().transparency = 1f;
		saveButton.GetComponent<Button>().enabled = true;

		if(errorMessage == string.Empty) return;

		KUtil.TrackEvent("Avatar", errorMessage, string.Empty, 0);
		Debug.Log(errorMessage);
	}

	public void WebcamShot()
	{
		// Takes one 240x240 frame right after Play and uses it as the source, then crops it
		// without the pinch step.
		WebCamTexture main = new WebCamTexture(240, 240);

		main.Play();

		Texture2D t2d = new Texture2D(240, 240);
		t2d.SetPixels(main.GetPixels(0, 0, 240, 240));
		t2d.Apply();

		main.Stop();

		userImage.texture = t2d;
		userImage.rectTransform.sizeDelta = new Vector2(240f,240f);

		sourceTex = t2d;

		Crop();
	}

	void OnDestroy()
	{
		// Removes every static chooser handler so the events no longer call this destroyed
		// instance.
		Prime31.EtceteraAndroidManager.albumChooserSucceededEvent -= this.Popup;
		Prime31.EtceteraAndroidManager.photoChooserSucceededEvent -= this.Popup;
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent -= HideLoading;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent -= HideLoading;
	}

	// Use this for initialization
	void Start () 
	{
		InitAvatarCropper();
	}

	public void InitAvatarCropper()
	{
		Prime31.EtceteraAndroidManager.albumChooserCancelledEvent += HideLoading;
		Prime31.EtceteraAndroidManager.photoChooserCancelledEvent += HideLoading;
		Prime31.EtceteraAndroidManager.albumChooserSucceededEvent += this.Popup;
		Prime31.EtceteraAndroidManager.photoChooserSucceededEvent += this.Popup;
	}
}
