/*
 * Requests a password-reset email. The click clears any error and starts a coroutine that posts
 * the entered email to the web forgot_password module, with the button replaced by a loading
 * indicator. The reply becomes a network error, an unexpected-body error, the server's
 * error_message, or a success modal.
 */
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine;

public class ResetPassword : MonoBehaviour
{
    public InputField EmailInput;
    public GameObject ErrorContainer;
    public TextMeshProUGUI ErrorLabel;

    public Button resetPasswordButton;
    public GameObject loadingIndicator;
    public ModalWithOneButton Modal;

    IEnumerator WaitAndSubmitResetForm()
    {
        WWWForm form = new WWWForm();

        form.AddField("email", EmailInput.text);

        loadingIndicator.SetActive(true);
        resetPasswordButton.gameObject.SetActive(false);
        WWW www = new WWW(Config.GetCurrentSFS().webUrl + "/?module=forgot_password&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);

        yield return www;

        if (www.error != null)
        {
            ShowError(www.error);
        }
        else
        {
            SimpleJSON.JSONNode rootNode = SimpleJSON.JSON.Parse(www.text);

            // Success needs parsed JSON with an error key and an empty or missing error_message.
            if (rootNode == null || rootNode["error"] == null)
            {
                ShowError("Unexpected response: " + www.text);
            }
            else if (!string.IsNullOrEmpty(rootNode["error_message"]))
            {
                ShowError(rootNode["error_message"]);
            }
            else
            {
                Modal.Popup("Sent Successfully", "Please check your email for further instructions");
            }
        }

        // Runs after every outcome, so the button comes back whether the request failed or
        // succeeded.
        loadingIndicator.SetActive(false);
        resetPasswordButton.gameObject.SetActive(true);
    }

    private void ShowError(string errorMessage)
    {
        if (errorMessage == string.Empty)
        {
            ErrorContainer.SetActive(false);
        }
        else
        {
            KUtil.TrackEvent("ForgotPassword", errorMessage, string.Empty, 0);
            ErrorContainer.SetActive(true);
            ErrorLabel.text = KUtil.Localize(errorMessage);
        }
    }

    public void ResetPasswordOnClick()
    {
        KUtil.TrackEvent("ForgotPassword", "ResetPasswordClicked", string.Empty, 0);

        ShowError(string.Empty);

        StartCoroutine(WaitAndSubmitResetForm());
    }
}
