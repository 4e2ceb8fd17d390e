/*
 * Registration screen. The button clears any error and starts a coroutine that posts the form
 * fields to the web registration endpoint. A response with an error message is shown. A
 * well-formed success saves the email and password to PlayerPrefs and to the SFS config for
 * autologin, then loads the connecting screen. FixedUpdate keeps the SmartFox event queue draining
 * while this screen is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class Register : MonoBehaviour
{
	public InputField EmailInput;
	public InputField PasswordInput;
	public InputField PasswordConfirmationInput;
	public InputField LoginInput;
	public InputField PhoneInput;
	public TextMeshProUGUI ErrorLabel;
	public GameObject ErrorContainer;
	public Button RegisterButton;

	// Use this for initialization
	void Start()
	{
        // Until the connecting screen has been shown, this screen hands over to it and returns
        // without wiring the button.
        if (!Config.connectingShown)
        {
            ScreenManager.Instance.LoadConnecting();
            return;
        }
		ErrorLabel.text = string.Empty;
        RegisterButton.onClick.AddListener(RegisterOnClick);
    }
		

	IEnumerator WaitAndSubmitRegisterForm()
	{
		WWWForm form = new WWWForm();
		form.AddField("__E_email", EmailInput.text);
		form.AddField("__P_password", PasswordInput.text);
		form.AddField("__X_password2", PasswordConfirmationInput.text);
		form.AddField("__F_login", LoginInput.text);
		form.AddField("phone", PhoneInput.text);

		WWW www = new WWW(string.Format("{0}/?module=jregister&type=json&language={1}", Config.GetCurrentSFS().webUrl, KUtil.GetWebUrlLanguageCode()), form);

		yield return www;

		if (www.error == null)
		{
			SimpleJSON.JSONNode jsonNode = SimpleJSON.JSON.Parse(www.text);

			// A reply counts as valid only if it parses and contains an error key. A non-empty
			// error_message means failure, and anything else is success.
			if (jsonNode == null || jsonNode["error"] == null)
			{
				ShowError("Unexpected response: " + www.text);
			}
			else if (!string.IsNullOrEmpty(jsonNode["error_message"]))
			{
				ShowError(jsonNode["error_message"]);
			}
			else
			{
				try
				{
					// A PlayerPrefs failure is swallowed, so the autologin settings below are
					// still applied.
					PlayerPrefs.SetString("Login", EmailInput.text);
					PlayerPrefs.SetString("Password", PasswordInput.text);
				}
				catch (PlayerPrefsException)
				{
				}

				Config.GetCurrentSFS().autologin = EmailInput.text;
				Config.GetCurrentSFS().autopassword = PasswordInput.text;
				Config.autoconnect = true;

				LoginOnClick();
			}
		}
		else
		{
			ShowError(www.error);
		}
	}

	void ShowError(string errorMessage)
	{
		// The empty string hides the error box. Any other text is tracked as an analytics event
		// and shown translated.
		if (errorMessage == string.Empty)
		{
			ErrorContainer.SetActive(false);
		}
		else
		{
			KUtil.TrackEvent("Menu", errorMessage);
			ErrorContainer.SetActive(true);
			ErrorLabel.SetTranslatedText(errorMessage);
		}
	}

	void RegisterOnClick()
	{
		KUtil.TrackEvent("Register", "RegisterClicked");
        ShowError(string.Empty);
        StartCoroutine(WaitAndSubmitRegisterForm());
    }

	void LoginOnClick()
	{
		KUtil.TrackEvent("Register", "LoginClicked");
        ScreenManager.Instance.LoadConnecting();
	}

	void FixedUpdate()
	{
		Singleton<SmartFox>.Instance.client.ProcessEventQueue();
	}
}
