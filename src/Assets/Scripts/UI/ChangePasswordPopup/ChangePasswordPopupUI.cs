/*
 * Drives the change-password popup. Popup shows and animates it, and OnOKClick validates the three
 * inputs locally before a coroutine posts the form to the web module. The content panel is swapped
 * for a loading indicator during the request and restored on every outcome. On success the new
 * password is stored in PlayerPrefs, and Close clears the inputs and deactivates the popup; on
 * failure an error is shown through the translated path or as raw text.
 */
using System.Collections;
using DG.Tweening;
using JetBrains.Annotations;
using MovementEffects;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChangePasswordPopupUI : MonoBehaviour
{
    public static ChangePasswordPopupUI Instance;

    public TextMeshProUGUI ErrorLabel;
    public GameObject ErrorContainer;
    public InputField CurrentPasswordInput;
    public InputField NewPasswordInput;
    public InputField NewPasswordConfirmationInput;

    public GameObject Content;
    public GameObject LoadingIndicator;


    void Awake()
    {
        Instance = this;
    }


    public void OnOKClick()
    {
        KUtil.TrackEvent("ChangePasswordPopup", "OKClicked");
        OnChangePasswordAnimationComplete();
    }

    public void Close()
    {
        KUtil.TrackEvent("ChangePasswordPopup", "Closed");
        // Clears all three fields so the next Popup starts empty.
        CurrentPasswordInput.text = NewPasswordInput.text = NewPasswordConfirmationInput.text = string.Empty;
        ShowError(string.Empty);
        gameObject.SetActive(false);
    }

    public void OnChangePasswordAnimationComplete()
    {        
        // Checks run in order and stop at the first failure, so only one message shows.
        if (CurrentPasswordInput.text == string.Empty)
        {
            ShowError("Enter your current password.");
            return;
        }
        if (NewPasswordInput.text == string.Empty)
        {
            ShowError("Enter new password.");
            return;
        }
        if(NewPasswordInput.text != NewPasswordConfirmationInput.text)
        {
            ShowError("Password confirmation is not correct.");
            return;
        }

        // For an empty string both helpers only hide the error container.
        ShowError(string.Empty);
        ShowUntranslatedError(string.Empty);
        StartCoroutine(WaitAndSubmitChangePasswordForm());
    }

    public void Popup()
    {
        ScreenManager.SetPopup(gameObject);
        Content.SetActive(true);
        LoadingIndicator.SetActive(false);
        
        // Content is reset to y 0 and then tweened from -1136 back to it over 0.5 s, so it slides
        // up into place.
        Content.transform.MoveTo("y", 0);
        transform.localPosition = new Vector3(0, transform.localPosition.y, transform.localPosition.z);
        Content.transform.DOLocalMoveY(-1136, 0.5f, true).From().SetEase(Ease.OutQuart);
    }

    
    private IEnumerator WaitAndSubmitChangePasswordForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("email", UserInfo.Email);
        form.AddField("current_password", CurrentPasswordInput.text);
        form.AddField("password", NewPasswordInput.text);

        Content.SetActive(false);
        LoadingIndicator.SetActive(true);
        Debug.Log("___# web URl = " + Config.GetCurrentSFS().webUrl);
        // The language code goes in the query string, while email, current and new password go in
        // the POST body.
        WWW www = new WWW(Config.GetCurrentSFS().webUrl + "/?module=jchange_password&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);
        yield return www;

        if (www.error != null)
        {
            LoadingIndicator.SetActive(false);
            Content.SetActive(true);
            ShowUntranslatedError(www.error);
            Debug.Log("the www error" + www.error);
        }
        else
        {
            JSONNode responseJson = JSON.Parse(www.text);
            // A reply that does not parse or lacks the "error" key is reported with the raw
            // response text.
            if (responseJson == null || responseJson["error"] == null)
            {
                LoadingIndicator.SetActive(false);
                Content.SetActive(true);
                ShowUntranslatedError("Unexpected response: " + www.text);
            }
            else if (!string.IsNullOrEmpty(responseJson["error_message"]))
            {
                LoadingIndicator.SetActive(false);
                Content.SetActive(true);
                Debug.Log("___# change password, unexpected response: <"+ responseJson["error_message"].ToString()+">");
                // ToString is compared with the quoted form, so the quote characters are part of
                // the match. Only this code gets a translated message; any other is shown as sent.
                if (responseJson["error_message"].ToString() == "\"wrong_current_password\"")
                {
                    Debug.Log("___# wrong current password should be translated");
                    ShowError("Wrong current password.");
                }
                else
                {
                    ShowUntranslatedError(responseJson["error_message"]);
                }
            }
            else
            {
                KUtil.TrackEvent("ChangePasswordPopup", "Successful");

                try
                {
                    // Stores the new password locally; a PlayerPrefsException is swallowed, and
                    // Close still runs.
                    PlayerPrefs.SetString("Password", NewPasswordInput.text);
                    LoadingIndicator.SetActive(false);
                    Content.SetActive(true);
                }
                catch (PlayerPrefsException)
                {
                }
                Close();
            }
        }
    }

    /// <summary>
    /// Unlike ShowError, the label is set as given without SetTranslatedTextConstant. Both log the
    /// message as a tracking event.
    /// </summary>
    private void ShowUntranslatedError(string errorMessage)
    {
        if(errorMessage == string.Empty)
        {
            ErrorContainer.SetActive(false);
        }
        else
        {
            KUtil.TrackEvent("ChangePasswordPopup", errorMessage);
            ErrorLabel.text = errorMessage;
            ErrorContainer.SetActive(true);
        }
    }

    private void ShowError(string errorMessage)
    {
        if (errorMessage == string.Empty)
        {
            ErrorContainer.SetActive(false);
        }
        else
        {
            KUtil.TrackEvent("ChangePasswordPopup", errorMessage);
            ErrorLabel.text = errorMessage;
            ErrorLabel.SetTranslatedTextConstant(errorMessage);
            ErrorContainer.SetActive(true);
        }
    }
}
