/*
 * Submits a new password in the recovery flow. Start copies the stored recovery email and code,
 * then deletes them along with the saved login and password, and turns autoconnect off. On click,
 * the fields are checked locally and a coroutine posts email, code and password to the web module.
 * A server error message sends the user back to the reset panel through ForgotPassword.instance
 * and shows a modal. On success, the email and new password are saved under the keys Login.Start
 * reads, autoconnect is turned on, and the connecting screen loads.
 */
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine;

public class NewPassword : MonoBehaviour
{
    public Button ChangePasswordButton;
    public TextMeshProUGUI ErrorLabel;
    public GameObject ErrorContainer;
    public InputField NewPasswordInput;
    public InputField NewPasswordConfirmationInput;
    public GameObject LoadingIndicator;
    public ModalWithOneButton Modal;

    /// <summary>
    /// Filled in Start just before the PlayerPrefs keys are deleted, so these fields hold the only
    /// copy the form posts.
    /// </summary>
    private string email;
    private string code;
    private string password;

    void Start()
    {
        email = PlayerPrefs.GetString("recover_email", null);
        code = PlayerPrefs.GetString("recover_code", null);

        PlayerPrefs.DeleteKey("Login");
        PlayerPrefs.DeleteKey("Password");

        Config.autoconnect = false;

        Config.GetCurrentSFS().autologin = null;
        Config.GetCurrentSFS().autopassword = null;

        PlayerPrefs.DeleteKey("recover_email");
        PlayerPrefs.DeleteKey("recover_code");
    }

    public void OnChangePasswordClick()
    {
        KUtil.TrackEvent("ForgotPassword", "ChangePasswordClicked", string.Empty, 0);

        // Checks run in order and stop at the first failure: empty, shorter than six characters
        // (so "abc12" is rejected), then different from the confirmation.
        if (NewPasswordInput.text == string.Empty)
        {
            ShowError("Enter new password.");
            return;
        }

        if (NewPasswordInput.text.Length < 6)
        {
            ShowError("Please enter at least 6 characters.");
            return;
        }

        if (NewPasswordInput.text != NewPasswordConfirmationInput.text)
        {
            ShowError("Password confirmation is not correct.");
            return;
        }

        ShowError(string.Empty);

        StartCoroutine(WaitAndSubmitChangePasswordForm());
    }

    /// <summary>
    /// Puts the button back in place of the loading indicator after a failed request.
    /// </summary>
    public void ResetForm()
    {
        LoadingIndicator.SetActive(false);
        ChangePasswordButton.gameObject.SetActive(true);
    }

    IEnumerator WaitAndSubmitChangePasswordForm()
    {
        WWWForm form = new WWWForm();
        password = NewPasswordInput.text;

        form.AddField("email", email);
        form.AddField("confirmation", code);
        form.AddField("password", password);

        LoadingIndicator.SetActive(true);
        ChangePasswordButton.gameObject.SetActive(false);
        WWW www = new WWW(Config.GetCurrentSFS().webUrl + "/?module=jchange_password&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);

        yield return www;

        if (www.error != null)
        {
            ResetForm();
            ShowError(www.error);
        }
        else
        {
            SimpleJSON.JSONNode rootNode = SimpleJSON.JSON.Parse(www.text);

            // A body that is not JSON or has no error key counts as unexpected. A non-empty
            // error_message is a refusal, and only otherwise is the change treated as done.
            if (rootNode == null || rootNode["error"] == null)
            {
                ResetForm();
                ShowError("Unexpected response: " + www.text);
            }
            else if (!string.IsNullOrEmpty(rootNode["error_message"]))
            {
                ResetForm();
                ForgotPassword.instance.resetPassword.SetActive(true);
                ForgotPassword.instance.changePassword.SetActive(false);
                Modal.Popup("Sorry", rootNode["error_message"]);
            }
            else
            {
                KUtil.TrackEvent("ForgotPassword", "ChangedPasswordSuccessfully", string.Empty, 0);
                try
                {
                    // The email itself is stored as the login; Login adds its platform prefix only
                    // when sending.
                    PlayerPrefs.SetString("Login", email);
                    PlayerPrefs.SetString("Password", password);
                }
                catch (PlayerPrefsException)
                {
                    // Exception is thrown when PlayerPrefs storage is full. No need to log.
                }

                Config.GetCurrentSFS().autologin = email;
                Config.GetCurrentSFS().autopassword = password;
                Config.autoconnect = true;

                DoLogin();
            }
        }
    }

    void DoLogin()
    {
        KUtil.TrackEvent("ForgotPassword", "LoginClicked", string.Empty, 0);

        ScreenManager.Instance.LoadConnecting();
    }

    private void ShowError(string errorMessage)
    {
        // An empty message hides the box; any other message is also sent as an analytics event
        // before being shown translated.
        if (errorMessage == string.Empty)
        {
            ErrorContainer.SetActive(false);
        }
        else
        {
            KUtil.TrackEvent("ForgotPassword", errorMessage, string.Empty, 0);
            ErrorContainer.SetActive(true);
            LocalizeTextMeshProUGUI.SetTranslatedTextConstant(ErrorLabel, errorMessage);
        }
    }
}
