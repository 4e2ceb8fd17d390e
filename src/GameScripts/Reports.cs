/*
 * Runs an in-app reporting popup: a categories panel leads to six report forms, and each panel is
 * wrapped in a ReportWindow that slides itself in and out and builds its own WWWForm. Awake fills
 * the reports list in the order of the type constants, so a type value doubles as a list index.
 * Start pre-fills every email field with the user's email and wires the player form's
 * sub-sections. Category buttons go through OnReportClick to ShowReport, which tracks
 * currentReport so only one panel shows at a time. OnSendClick builds the current form and posts
 * it in the WaitAndSubmitBug coroutine, which returns to the categories panel on success.
 */
using LitJson;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Reports: MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the nested ReportWindow reads every form field through it, so GetForm only
    /// works once an instance has woken.
    /// </summary>
    public static Reports Instance;

    /// <summary>
    /// Type constants are also indexes into reports, and, minus one, into ReportsButtons and
    /// SendButtons; CATEGORIES has no form of its own.
    /// </summary>
    private const int CATEGORIES = 0;
    private const int OTHER = 1;
    private const int SUGGESTIONS = 2;
    private const int PLAYER = 3;
    private const int GAME = 4;
    private const int SUBSCRIPTION = 5;
    private const int POINTS = 6;
    public PopupUI ReportCategories;
    public PopupUI ReportOther;
    public PopupUI ReportSuggestions;
    public PopupUI ReportPlayer;
    public PopupUI ReportGame;
    public PopupUI ReportSubscription;
    public PopupUI ReportPoints;
    public UITimePickerUGUI timePicker;
    public UIDatePickerUGUI datePicker;
    public ErrorMessagePopupUGUI errorWindowPopup;
    public MessagePopupUGUI messagePopup;
    /// <summary>
    /// Index 0 is the categories panel; the rest follow the type constants.
    /// </summary>
    private List<ReportWindow> reports = new List<ReportWindow>();
    /// <summary>
    /// The panel now on screen; null until Show runs, and compared by reference in Close and
    /// ShowReport.
    /// </summary>
    private ReportWindow currentReport;
    public Button CancelButton;
    /// <summary>
    /// Position i opens reports[i + 1], so this array must list buttons in constant order starting
    /// from OTHER.
    /// </summary>
    public Button[] ReportsButtons;
    public Button[] CloseButtons;
    /// <summary>
    /// Indexed by report type minus one, so SendButtons[0] belongs to the OTHER form and the order
    /// must match the constants.
    /// </summary>
    public Button[] SendButtons;

    public Button reportBadPhoto;
    public Button reportBadBehaviour;
    public Button backtoReportPlayerHomeSection;

    public GameObject badPhotoSection;
    public GameObject badBehaviourSection;
    public GameObject reportPlayerHomeSection;
    public GameObject reportPlayerDetailsSection;
    
    public InputField ReportOtherDescription;
    public InputFieldTMProUGUI ReportOtherEmail;    
    
    public InputField ReportSuggestionsDescription;
    public InputFieldTMProUGUI ReportSuggestionsEmail;
    
    public TMPro.TextMeshProUGUI ReportPlayerProblemDate;
    public Button ReportPlayerProblemDatePicker;
    public TMPro.TextMeshProUGUI ReportPlayerProblemTime;
    public Button ReportPlayerProblemTimePicker;
    public InputField ReportPlayerName;
    public InputField ReportPlayerDescription;
    public InputFieldTMProUGUI ReportPlayerEmail;
    
    public TMPro.TextMeshProUGUI ReportGameProblemDate;
    public Button ReportGameProblemDatePicker;
    public TMPro.TextMeshProUGUI ReportGameProblemTime;
    public Button ReportGameProblemTimePicker;
    public InputField ReportGameDescription;
    public InputFieldTMProUGUI ReportGameEmail;
    
    public TMPro.TextMeshProUGUI ReportSubscriptionSmsDate;
    public Button ReportSubscriptionSmsDatePicker;
    public TMPro.TextMeshProUGUI ReportSubscriptionSmsTime;
    public Button ReportSubscriptionSmsTimePicker;
    public InputFieldTMProUGUI ReportSubscriptionPhone;
    public InputFieldTMProUGUI ReportSubscriptionEmail;
    public InputField ReportSubscriptionDescription;
    public KDropMenu ReportSubscriptionChannelSelect;
    public InputFieldTMProUGUI ReportSubscriptionTransactionNumber;

    public TMPro.TextMeshProUGUI ReportPointsProblemDate;
    public Button ReportPointsProblemDatePicker;
    public TMPro.TextMeshProUGUI ReportPointsProblemTime;
    public Button ReportPointsProblemTimePicker;
    public InputFieldTMProUGUI ReportPointsBefore;
    public InputFieldTMProUGUI ReportPointsAfter;
    public InputField ReportPointsDescription;
    public InputFieldTMProUGUI ReportPointsEmail;
    public GameObject loadingIndicator;

    private void Awake()
    {
        Instance = this;
        // Insertion order must follow the constants because later code looks up reports by type
        // and by button index.
        reports.Add(new ReportWindow(ReportCategories, CATEGORIES));
        reports.Add(new ReportWindow(ReportOther, OTHER));
        reports.Add(new ReportWindow(ReportSuggestions, SUGGESTIONS));
        reports.Add(new ReportWindow(ReportPlayer, PLAYER));
        reports.Add(new ReportWindow(ReportGame, GAME));
        reports.Add(new ReportWindow(ReportSubscription, SUBSCRIPTION));
        reports.Add(new ReportWindow(ReportPoints, POINTS));

        CancelButton.onClick.AddListener(OnCancelClick);
        foreach (var button in CloseButtons)
            button.onClick.AddListener(OnReportCloseClick);
        foreach (var button in SendButtons)
            button.onClick.AddListener(OnSendClick);
        // Each picker button gets its own lambda so the shared handler knows which button's text
        // child to fill.
        ReportPlayerProblemDatePicker.onClick.AddListener( () => {
            OnDatePickerClick(ReportPlayerProblemDatePicker, "ReportPlayerProblemDate");
        });

        ReportPlayerProblemTimePicker.onClick.AddListener( () => {
            OnTimePickerClick(ReportPlayerProblemTimePicker, "ReportPlayerProblemTime");
        });

        ReportGameProblemDatePicker.onClick.AddListener( () => {
            OnDatePickerClick(ReportGameProblemDatePicker, "ReportGameProblemDate");
        });

        ReportGameProblemTimePicker.onClick.AddListener( () => {
            OnTimePickerClick(ReportGameProblemTimePicker, "ReportGameProblemTime");
        });

        ReportSubscriptionSmsDatePicker.onClick.AddListener( () => {
            OnDatePickerClick(ReportSubscriptionSmsDatePicker, "ReportSubscriptionSmsDate");
        });

        ReportSubscriptionSmsTimePicker.onClick.AddListener( () => {
            OnTimePickerClick(ReportSubscriptionSmsTimePicker, "ReportSubscriptionSmsTime");
        });

        ReportPointsProblemDatePicker.onClick.AddListener( () => {
            OnDatePickerClick(ReportPointsProblemDatePicker, "ReportPointsProblemDate");
        });

        ReportPointsProblemTimePicker.onClick.AddListener( () => {
            OnTimePickerClick(ReportPointsProblemTimePicker, "ReportPointsProblemTime");
        });
    }

    private void Start()
    {
        // Placeholders are hidden and text objects shown so the pre-filled email appears as
        // entered text rather than as a hint.
        ReportOtherEmail.placeholder.gameObject.SetActive(false);
        ReportSuggestionsEmail.placeholder.gameObject.SetActive(false);
        ReportGameEmail.placeholder.gameObject.SetActive(false);
        ReportSubscriptionEmail.placeholder.gameObject.SetActive(false);
        ReportPointsEmail.placeholder.gameObject.SetActive(false);
        ReportPlayerEmail.placeholder.gameObject.SetActive(false);

        ReportOtherEmail.text.gameObject.SetActive(true);
        ReportSuggestionsEmail.text.gameObject.SetActive(true);
        ReportGameEmail.text.gameObject.SetActive(true);
        ReportSubscriptionEmail.text.gameObject.SetActive(true);
        ReportPointsEmail.text.gameObject.SetActive(true);
        ReportPlayerEmail.text.gameObject.SetActive(true);

        // One email fills all six forms; the user can still edit each one, and GetForm reads
        // whatever text is there at send time.
        String userEmail = KUtil.GetUserEmail();

        ReportPointsEmail.text.text = userEmail;
        ReportSubscriptionEmail.text.text = userEmail;
        ReportGameEmail.text.text = userEmail;
        ReportSuggestionsEmail.text.text = userEmail;
        ReportOtherEmail.text.text = userEmail;
        ReportPlayerEmail.text.text = userEmail;

        // The player form starts on a home section with two choices; each choice hides home, shows
        // the details section and turns on exactly one of the photo or behaviour sub-sections.
        reportBadPhoto.onClick.AddListener(delegate() {
            reportPlayerHomeSection.SetActive(false);
            badBehaviourSection.SetActive(false);
            badPhotoSection.SetActive(true);
            reportPlayerDetailsSection.SetActive(true);
        });

        reportBadBehaviour.onClick.AddListener(delegate() {
            reportPlayerHomeSection.SetActive(false);
            badBehaviourSection.SetActive(true);
            badPhotoSection.SetActive(false);
            reportPlayerDetailsSection.SetActive(true);
        });

        // Returns the player form to its home state by hiding the details section and both
        // sub-sections.
        backtoReportPlayerHomeSection.onClick.AddListener(delegate() {
            reportPlayerHomeSection.SetActive(true);
            badBehaviourSection.SetActive(false);
            badPhotoSection.SetActive(false);
            reportPlayerDetailsSection.SetActive(false);
        });
    }

    /// <summary>
    /// Resets currentReport to the categories entry without hiding whatever form was current, then
    /// slides the categories popup up from the bottom.
    /// </summary>
    public void Show()
    {
        currentReport = reports[0];
        ReportCategories.SlideFromBottom();
    }

    /// <summary>
    /// On the categories panel the whole popup slides away; inside a form it goes back to
    /// categories and hands this GameObject to ScreenManager.SetPopup again.
    /// </summary>
    public void Close()
    {
        if (currentReport == reports[0])
            Hide();
        else
        {
            OnReportCloseClick();
            ScreenManager.SetPopup(gameObject);
        }

    }

    public void Hide()
    {
        ReportCategories.SlideToBottom();
    }

    /// <summary>
    /// Pairs a popup with its type constant; the type decides both the slide animation and which
    /// fields GetForm collects.
    /// </summary>
    private class ReportWindow
    {
        public PopupUI popup;
        int reportType;

        public ReportWindow(PopupUI popup, int reportType)
        {
            this.popup = popup;
            this.reportType = reportType;
        }

        public int GetReportType() { return this.reportType; }

        /// <summary>
        /// The categories panel moves only its content RectTransform in from the right over 0.5,
        /// while forms slide the whole popup in from the left.
        /// </summary>
        public void Show()
        {
            Debug.Log("IMPORTANT: This is the reportType value: " + this.reportType);
            if (reportType == CATEGORIES)
            {
                Debug.Log("IMPORTANT: This is Categories");
                popup.content.GetComponent<RectTransform>().RectSlideFromRight(0.5f);
            }
            else
            {
                Debug.Log("IMPORTANT: This is not Categories");
                popup.SlideFromLeft();
            }
                
        }

        /// <summary>
        /// Mirrors Show: categories content slides out to the right, forms slide out to the left.
        /// </summary>
        public void Hide()
        {
            if (reportType == CATEGORIES)
            {
                popup.content.GetComponent<RectTransform>().RectSlideToRight(0.5f);
            }
            else
            {
                popup.SlideToLeft();
            }
        }

        /// <summary>
        /// Returns null for CATEGORIES or any unknown type, and WaitAndSubmitBug stops on a null
        /// form. Each case picks a department id by subscription state and adds that form's fields;
        /// the shared tail then adds account, device, app version, server and connection speed.
        /// </summary>
        public WWWForm GetForm()
        {
            WWWForm form = new WWWForm();

            int department_id;
            var hasSubScription = UserInfo.IsSubscribed();
    
            switch (reportType)
            {
                case OTHER:
                    // The department id depends on subscription; for example, an OTHER report
                    // sends 17 for a subscribed user and 19 otherwise.
                    department_id = hasSubScription ? 17 : 19;
                    form.AddField("description", Instance.ReportOtherDescription.text);
                    form.AddField("user_email", Instance.ReportOtherEmail.text.text);
                    break;
                case SUGGESTIONS:
                    department_id = hasSubScription ? 16 : 20;
                    form.AddField("description", Instance.ReportSuggestionsDescription.text);
                    form.AddField("user_email", Instance.ReportSuggestionsEmail.text.text);
                    Debug.Log(Instance.ReportSuggestionsDescription.text);
                    break;
                case PLAYER:
                    department_id = hasSubScription ? 14 : 21;
                    // problem_time is the date label text and the time label text joined by one
                    // space, in whatever format the pickers wrote.
                    form.AddField("problem_time", Instance.ReportPlayerProblemDate.text + " " + Instance.ReportPlayerProblemTime.text);
                    form.AddField("player_name", Instance.ReportPlayerName.text);
                    form.AddField("description", Instance.ReportPlayerDescription.text);
                    form.AddField("user_email", Instance.ReportPlayerEmail.text.text);
                    // Player reports also attach the chat box's user info and chat text, so
                    // ChatBox.Instance must exist when this form is sent.
                    form.AddField("users_info", ChatBox.Instance.GetChatUsersInfoString());
                    form.AddField("chat_message", ChatBox.Instance.GetChatText());
                    break;
                case GAME:
                    department_id = hasSubScription ? 15: 18;
                    form.AddField("problem_time", Instance.ReportGameProblemDate.text + " " + Instance.ReportGameProblemTime.text);
                    form.AddField("description", Instance.ReportGameDescription.text);
                    form.AddField("user_email", Instance.ReportGameEmail.text.text);
                    break;
                case SUBSCRIPTION:
                    department_id = hasSubScription ? 13: 23;
                    form.AddField("sms_time", Instance.ReportSubscriptionSmsDate.text + " " + Instance.ReportSubscriptionSmsTime.text);
                    form.AddField("description", Instance.ReportSubscriptionDescription.text);
                    form.AddField("phone", Instance.ReportSubscriptionPhone.text.text);
                    // Only the first stored receipt is sent, its value as the item and its key as
                    // the text; with no stored receipts both fields are left out.
                    var unValidReceipts = GetNotValidatedReceipts();
                    if (unValidReceipts.Count() > 0)
                    {
                        form.AddField("user_receipt_item", unValidReceipts.First().Value);
                        form.AddField("user_receipt_text", unValidReceipts.First().Key);
                    }
                        
                    form.AddField("user_email", Instance.ReportSubscriptionEmail.text.text);
                    // Sends the text of the selected channel item, so SelectedIndex must lie
                    // within items.
                    form.AddField("subscription_channel", Instance.ReportSubscriptionChannelSelect.items[Instance.ReportSubscriptionChannelSelect.SelectedIndex]);
                    form.AddField("transaction_number", Instance.ReportSubscriptionTransactionNumber.text.text);
                    break;
                case POINTS:
                    department_id = hasSubScription ? 12: 22;
                    form.AddField("problem_time", Instance.ReportPointsProblemDate.text + " " + Instance.ReportPointsProblemTime.text);
                    form.AddField("description", Instance.ReportPointsDescription.text);
                    form.AddField("points_before", Instance.ReportPointsBefore.text.text);
                    form.AddField("points_after", Instance.ReportPointsAfter.text.text);
                    form.AddField("user_email", Instance.ReportPointsEmail.text.text);
                    break;
                default:
                    return null;
            }

            // Stays empty on platforms other than Android and iPhone.
            string platform = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
                platform = "KammelnaBalootAndroid";
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
                platform = "KammelnaBalootIOS";

            form.AddField("user_name", UserInfo.Email);
            form.AddField("department_id", department_id);
            form.AddField("from", platform);
            form.AddField("device_model", SystemInfo.deviceModel);
            form.AddField("device_name", SystemInfo.deviceName);
            form.AddField("operating_system", SystemInfo.operatingSystem);
            form.AddField("device_type", SystemInfo.deviceType.ToString());
            form.AddField("app_version", CurrentBundleVersion.version);

            string serverNumber = Config.GetCurrentServerId();

            // The server id gets an "sfs" prefix; an id of "3" is sent as "sfs3".
            form.AddField("server_number", "sfs" + serverNumber);
            
            // If PingBars throws, bars stays 0 and the report says "Slow".
            int bars = 0;
            try {
                bars = PingBars.Instance.GetBars();
            } catch (Exception e) {}

            string speedString = "Slow";
            // Bars map as 0 or 1 to Slow, 2 to Medium-Slow, 3 to Medium, 4 to Medium-Fast and 5 to
            // Fast, and any other value to Slow.
            switch (bars)
            {
                case 0:
                    speedString = "Slow";
                    break;
                case 1:
                    speedString = "Slow";
                    break;
                case 2:
                    speedString = "Medium-Slow";
                    break;
                case 3:
                    speedString = "Medium";
                    break;
                case 4:
                    speedString = "Medium-Fast";
                    break;
                case 5:
                    speedString = "Fast";
                    break;
                default:
                    speedString = "Slow";
                    break;
            }

      

            form.AddField("speed", speedString);

            return form;
        }

        /// <summary>
        /// Decrypts the "receipts" PlayerPrefs entry, parses it as a JSON object and copies each
        /// key and string value. Any exception is swallowed, so the result holds whatever was
        /// copied before the failure, which is empty if the read or parse failed.
        /// </summary>
        private Dictionary<string, string> GetNotValidatedReceipts()
        {
            var receipts = new Dictionary<string, string>();
            try
            {
                var receiptsData = EncryptionHelper.Decrypt(PlayerPrefs.GetString("receipts", string.Empty));
                var receiptsObj = JSON.Parse(receiptsData).AsObject;
                foreach (var kvp in receiptsObj)
                {
                    receipts.Add(kvp.Key, kvp.Value.Value);
                }

            }
            catch (Exception e)
            {

            }
            return receipts;
        }
    }

    /// <summary>
    /// Leaves the open form by showing the categories panel, which hides the form through
    /// ShowReport.
    /// </summary>
    private void OnReportCloseClick()
    {
        ShowReport(reports[0]);
    }

	/// <summary>
	/// Finds the clicked button's position and opens the matching report; for example,
	/// ReportsButtons[2] opens reports[3], the PLAYER form. A button not in the array does nothing.
	/// </summary>
	public void OnReportClick(Button clickedButton)
	{
		for(int i = 0; i < ReportsButtons.Length; ++i)
			if(ReportsButtons[i] == clickedButton)
				ShowReport(reports[i + 1]);
    }
    
    /// <summary>
    /// Showing the panel already current is a no-op; otherwise the old panel slides out before the
    /// new one slides in and is recorded.
    /// </summary>
    private void ShowReport(ReportWindow report)
    {
        if (currentReport == report)
            return;

        if (currentReport != null)
            currentReport.Hide();

        report.Show();
        currentReport = report;
    }

    /// <summary>
    /// Maps a type constant to its English name, with an empty string for unknown values.
    /// </summary>
    private string GetReportNameByType(int reportType)
    {
        switch (reportType)
        {
            case CATEGORIES:
                return "Categories";
            case OTHER:
                return "Other";
            case SUGGESTIONS:
                return "Suggestions";
            case PLAYER:
                return "Player";
            case GAME:
                return "Game";
            case SUBSCRIPTION:
                return "Subscription";
            case POINTS:
                return "Points";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// The form is built now, so it captures the field text at click time. Hiding this form's send
    /// button stops duplicate submissions until the coroutine restores it.
    /// </summary>
    void OnSendClick()
    {
        loadingIndicator.SetActive(true);
        SendButtons[currentReport.GetReportType() - 1].gameObject.SetActive(false);
        StartCoroutine(WaitAndSubmitBug(currentReport.GetForm()));
    }

    void OnCancelClick()
    {
        Hide();
    }

    /// <summary>
    /// Swaps the button's "EmptyDisplayText" child for its "InputText" child, points the date
    /// picker at that text and calls the picker's Now method after 0.1 seconds.
    /// </summary>
    private void OnDatePickerClick(Button clickableField, string dateStringName)
    {
        clickableField.transform.FindChild("EmptyDisplayText").gameObject.SetActive(false);
        var txtField = clickableField.transform.FindChild("InputText").GetComponent<TMPro.TextMeshProUGUI>();
        txtField.gameObject.SetActive(true);

        datePicker.field = clickableField.transform.FindChild("InputText").GetComponent<TMPro.TextMeshProUGUI>();
        datePicker.gameObject.SetActive(true);
        datePicker.Invoke("Now", 0.1f);
    }
    
    /// <summary>
    /// Same steps as OnDatePickerClick, aimed at the time picker.
    /// </summary>
    private void OnTimePickerClick(Button clickableField, string timeStringName)
    {
        Debug.Log("A click is detected!");
        clickableField.transform.FindChild("EmptyDisplayText").gameObject.SetActive(false);
        var txtField = clickableField.transform.FindChild("InputText").GetComponent<TMPro.TextMeshProUGUI>();
        txtField.gameObject.SetActive(true);

        timePicker.field = clickableField.transform.FindChild("InputText").GetComponent<TMPro.TextMeshProUGUI>();
        timePicker.gameObject.SetActive(true);
        timePicker.Invoke("Now", 0.1f);
    }

    /// <summary>
    /// Posts to the current server's web URL with module report_bug, a JSON response type and the
    /// UI language code.
    /// </summary>
    IEnumerator WaitAndSubmitBug(WWWForm form)
    {
        if (form == null)
            yield break;
        
        WWW www = new WWW(Config.GetCurrentSFS().webUrl + "/?module=report_bug&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);
        yield return www;

        // Each failure branch (transport error, an unparseable body, or a non-empty error_message)
        // shows the error, hides the loader and brings the send button back. The form stays open
        // with its text, so the user can retry.
        if (www.error != null)
        {
            errorWindowPopup.PopQuickError(www.error);
            loadingIndicator.SetActive(false);
            SendButtons[currentReport.GetReportType() - 1].gameObject.SetActive(true);
        }
        else
        {
            JSONNode ret = JSON.Parse(www.text);
            if (ret == null)
            {
                errorWindowPopup.PopQuickError("Unexpected response: " + www.text);
                loadingIndicator.SetActive(false);
                SendButtons[currentReport.GetReportType() - 1].gameObject.SetActive(true);
            }
            else if (!string.IsNullOrEmpty((string)ret["error_message"]))
            {
                errorWindowPopup.PopQuickError((string)ret["error_message"]);
                loadingIndicator.SetActive(false);
                SendButtons[currentReport.GetReportType() - 1].gameObject.SetActive(true);
            }
            else
            {
                // On success the localized template is filled with the email the server returned
                // and passed through KUtil.FixRTL before it is shown.
                string translationText = LocalizationText.GetText("Report sent. Response will be sent to {0}");
                string messageText = KUtil.FixRTL(string.Format(translationText, (string)ret["email"]));
                messagePopup.Popup(messageText, false);
                loadingIndicator.SetActive(false);
                SendButtons[currentReport.GetReportType() - 1].gameObject.SetActive(true);
                
                // Resetting to categories before hiding means the next Show starts from the
                // categories panel.
                ShowReport(reports[0]);
                Hide();
            }
        }
    }
}
