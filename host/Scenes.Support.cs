// Support parts of the menu and the game: the report windows with their date and time pickers, the maintenance banner,
// the small components; and the first scene's logger.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    /// <summary>
    /// The logger is a separate root object, made beside the Initializer root rather than under it.
    /// </summary>
    static partial void InitializerLogging(GameObject root)
    {
        Root("Logger", typeof(KLogger));
    }

    /// <summary>
    /// The version label starts empty and gets a VersionUGUI on the same object; a ChatBox is
    /// always added here, while GameSupport adds one only if none exists.
    /// </summary>
    static partial void MenuSupport(GameObject canvas)
    {
        ReportWindows(canvas);
        MaintenanceBanner(canvas);
        Label(canvas, "Version", "").gameObject.AddComponent<VersionUGUI>();
        Add<DateToText>(canvas, "ThemeExpiry");
        Add<ChatBox>(canvas);
        MainCamera();
    }

    static partial void GameSupport(GameObject canvas)
    {
        ReportWindows(canvas);
        MaintenanceBanner(canvas);
        // The extra buttons' bar (500 high) waits wholly above the screen (y 828); Toggle slides it down to y 567.
        TopbarExtraButtons extra = Add<TopbarExtraButtons>(canvas);
        extra.transform.localPosition = new Vector3(0, 828, 0);
        ((RectTransform)extra.transform).sizeDelta = new Vector2(Screen.width, 500);
        Label(extra.gameObject, "Text", "Extra buttons");
        Button more = Add<Button>(canvas, "MoreButton");
        // Add already put a Button on MoreButton, so Pressing finds it instead of adding another
        // and hooks extra.Toggle to it.
        Pressing(more.gameObject, "...", extra.Toggle);
        // FindObjectOfType searches the loaded scenes, so when a ChatBox already exists no second
        // one is made.
        if (Object.FindObjectOfType<ChatBox>() == null) Add<ChatBox>(canvas);
        MainCamera();
    }

    // The scene's camera (one made here if the scene has none), kept at the reference aspect.
    static void MainCamera()
    {
        // Camera.main returns the first enabled camera tagged MainCamera; when there is none, a
        // new root camera is made, and the tag is set so later lookups find it.
        GameObject camera = Camera.main != null ? Camera.main.gameObject : Root("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        // CameraResize is added on each call, and MenuSupport and GameSupport each call this once,
        // with a 1280 by 720 reference.
        camera.AddComponent<CameraResize>().referenceResoulation = new Vector2(1280, 720);
    }

    // The banner (300 high) waits wholly above the screen (y 650) until a maintenance notice slides it down to y 480.
    static void MaintenanceBanner(GameObject canvas)
    {
        MaintenanceNotice notice = Add<MaintenanceNotice>(canvas);
        notice.transform.localPosition = new Vector3(0, 650, 0);
        ((RectTransform)notice.transform).sizeDelta = new Vector2(Screen.width, 300);
        Button close = Add<Button>(notice.gameObject, "Close");
        close.onClick.AddListener(notice.CloseButton);
    }

    /// <summary>
    /// The index order matches ReportsButtons, SendButtons, CloseButtons and the windows below: 0
    /// Other, 1 Suggestions, 2 Player, 3 Game, 4 Subscription, 5 Points.
    /// </summary>
    static readonly string[] ReportTitles = { "Other", "Suggestions", "Player", "Game", "Subscription", "Points" };

    static void ReportWindows(GameObject canvas)
    {
        Reports reports = Add<Reports>(canvas);
        // Each array gets six slots, one per report window; the loop and the windows below read
        // indexes 0 to 5 of all three arrays.
        reports.ReportsButtons = new Button[6];
        reports.CloseButtons = new Button[6];
        reports.SendButtons = new Button[6];
        // A message popup already in the loaded scenes is used as it is; only when none is found
        // is one built here with its OK label.
        reports.messagePopup = Object.FindObjectOfType<MessagePopupUGUI>();
        if (reports.messagePopup == null)
        {
            reports.messagePopup = Popup<MessagePopupUGUI>(canvas, "MessagePopup");
            Label(reports.messagePopup.OKButton.gameObject, "Text", "OK");
        }
        // The error popup works the same way; a new one also gets an Image on its blocker, as
        // StorePopup does.
        reports.errorWindowPopup = Object.FindObjectOfType<ErrorMessagePopupUGUI>();
        if (reports.errorWindowPopup == null)
        {
            reports.errorWindowPopup = Popup<ErrorMessagePopupUGUI>(canvas, "ErrorPopup");
            reports.errorWindowPopup.blocker.gameObject.AddComponent<Image>();
            Label(reports.errorWindowPopup.confirmationButton.gameObject, "Text", "OK");
        }
        // Each call makes a picker button under Reports, writes it to the out field and returns
        // its hidden InputText label. Both fields are set before Engine.Fill, so Fill leaves them.
        reports.ReportPlayerProblemDate = DateOrTime(reports, "ReportPlayerProblemDatePicker", "Date", out reports.ReportPlayerProblemDatePicker);
        reports.ReportPlayerProblemTime = DateOrTime(reports, "ReportPlayerProblemTimePicker", "Time", out reports.ReportPlayerProblemTimePicker);
        reports.ReportGameProblemDate = DateOrTime(reports, "ReportGameProblemDatePicker", "Date", out reports.ReportGameProblemDatePicker);
        reports.ReportGameProblemTime = DateOrTime(reports, "ReportGameProblemTimePicker", "Time", out reports.ReportGameProblemTimePicker);
        reports.ReportSubscriptionSmsDate = DateOrTime(reports, "ReportSubscriptionSmsDatePicker", "SMS date", out reports.ReportSubscriptionSmsDatePicker);
        reports.ReportSubscriptionSmsTime = DateOrTime(reports, "ReportSubscriptionSmsTimePicker", "SMS time", out reports.ReportSubscriptionSmsTimePicker);
        reports.ReportPointsProblemDate = DateOrTime(reports, "ReportPointsProblemDatePicker", "Date", out reports.ReportPointsProblemDatePicker);
        reports.ReportPointsProblemTime = DateOrTime(reports, "ReportPointsProblemTimePicker", "Time", out reports.ReportPointsProblemTimePicker);
        Engine.Fill(reports);

        // The categories window holds the six report buttons followed by Cancel, a seven-element
        // array built by Append and ToArray.
        Window(reports.ReportCategories, "Report a problem", reports.ReportsButtons.Append(reports.CancelButton).ToArray());
        for (int i = 0; i < 6; i++)
        {
            // The button is copied into a local declared inside the loop so each listener keeps
            // its own. A lambda over i would read its final value, 6, and index past the array.
            Button button = reports.ReportsButtons[i];
            button.onClick.AddListener(() => reports.OnReportClick(button));
            Label(button.gameObject, "Text", ReportTitles[i]);
            Label(reports.SendButtons[i].gameObject, "Text", "Send");
            Label(reports.CloseButtons[i].gameObject, "Text", "Back");
        }
        Label(reports.CancelButton.gameObject, "Text", "Cancel");
        Window(reports.ReportOther, "Other", reports.ReportOtherDescription, reports.ReportOtherEmail, reports.SendButtons[0], reports.CloseButtons[0]);
        Window(reports.ReportSuggestions, "Suggestions", reports.ReportSuggestionsDescription, reports.ReportSuggestionsEmail, reports.SendButtons[1], reports.CloseButtons[1]);
        // The player window holds four sections; only the home section, with the bad photo and bad
        // behaviour buttons, stays active once the other three are hidden below.
        Window(reports.ReportPlayer, "Report a player", reports.reportPlayerHomeSection.transform, reports.badPhotoSection.transform,
            reports.badBehaviourSection.transform, reports.reportPlayerDetailsSection.transform, reports.CloseButtons[2]);
        Place(reports.reportPlayerHomeSection, reports.reportBadPhoto, reports.reportBadBehaviour);
        Label(reports.reportBadPhoto.gameObject, "Text", "Bad photo");
        Label(reports.reportBadBehaviour.gameObject, "Text", "Bad behaviour");
        Label(reports.badPhotoSection, "Text", "Report a bad photo");
        Label(reports.badBehaviourSection, "Text", "Report bad behaviour");
        Place(reports.reportPlayerDetailsSection, reports.ReportPlayerProblemDatePicker, reports.ReportPlayerProblemTimePicker, reports.ReportPlayerName,
            reports.ReportPlayerDescription, reports.ReportPlayerEmail, reports.SendButtons[2], reports.backtoReportPlayerHomeSection);
        Label(reports.backtoReportPlayerHomeSection.gameObject, "Text", "Back");
        reports.badPhotoSection.SetActive(false);
        reports.badBehaviourSection.SetActive(false);
        reports.reportPlayerDetailsSection.SetActive(false);
        Window(reports.ReportGame, "Game problem", reports.ReportGameProblemDatePicker, reports.ReportGameProblemTimePicker, reports.ReportGameDescription,
            reports.ReportGameEmail, reports.SendButtons[3], reports.CloseButtons[3]);
        Window(reports.ReportSubscription, "Subscription problem", reports.ReportSubscriptionSmsDatePicker, reports.ReportSubscriptionSmsTimePicker,
            reports.ReportSubscriptionPhone, reports.ReportSubscriptionEmail, reports.ReportSubscriptionDescription, reports.ReportSubscriptionChannelSelect,
            reports.ReportSubscriptionTransactionNumber, reports.SendButtons[4], reports.CloseButtons[4]);
        Window(reports.ReportPoints, "Points problem", reports.ReportPointsProblemDatePicker, reports.ReportPointsProblemTimePicker, reports.ReportPointsBefore,
            reports.ReportPointsAfter, reports.ReportPointsDescription, reports.ReportPointsEmail, reports.SendButtons[5], reports.CloseButtons[5]);

        // The subscription channel list offers three entries; its item prefab gets a Button and an
        // empty Text label, and pressing the dropdown itself calls Toggle.
        KDropMenu channels = reports.ReportSubscriptionChannelSelect;
        channels.items = new List<string> { "SMS", "Google Play", "App Store" };
        channels.listItemPrefab.AddComponent<Button>();
        Label(channels.listItemPrefab, "Text", "");
        channels.gameObject.AddComponent<Button>().onClick.AddListener(channels.Toggle);

        // Month names run in calendar order, so index 0 is January and index 11 December.
        Wheel(reports.datePicker.pickerDays.monthsPicker, "January", "February", "March", "April", "May", "June", "July", "August",
            "September", "October", "November", "December");
        // Days are always 1 to 31 whatever the month; hours are 01 to 12 and minutes 00 to 59,
        // since the format "00" pads 5 to "05".
        Wheel(reports.datePicker.pickerDays.daysPicker, Enumerable.Range(1, 31).Select(d => d.ToString()).ToArray());
        Wheel(reports.timePicker.hoursPicker, Enumerable.Range(1, 12).Select(h => h.ToString("00")).ToArray());
        Wheel(reports.timePicker.minutesPicker, Enumerable.Range(0, 60).Select(m => m.ToString("00")).ToArray());
        Wheel(reports.timePicker.ampmPicker, "AM", "PM");
        Label(reports.datePicker.CloseButton.gameObject, "Text", "Done");
        Label(reports.timePicker.CloseButton.gameObject, "Text", "Done");
        reports.datePicker.gameObject.SetActive(false);
        reports.timePicker.gameObject.SetActive(false);
        Hint(reports.ReportSubscriptionPhone, "Phone");
        Hint(reports.ReportSubscriptionTransactionNumber, "Transaction number");
        Hint(reports.ReportPointsBefore, "Points before");
        Hint(reports.ReportPointsAfter, "Points after");
        // Passing true includes inactive objects, which is needed because Window has already
        // hidden every window's content; each field's clear button starts hidden.
        foreach (InputFieldTMProUGUI field in reports.GetComponentsInChildren<InputFieldTMProUGUI>(true))
            field.clear.gameObject.SetActive(false);
        Label(reports.loadingIndicator, "Text", "Sending...");
        reports.loadingIndicator.SetActive(false);
        // Moving the two popups last among their parent's children draws them over their siblings,
        // since uGUI renders later siblings on top; a found popup moves within its own parent.
        reports.messagePopup.transform.SetAsLastSibling();
        reports.errorWindowPopup.transform.SetAsLastSibling();
    }

    // A date or time field: a button that shows "EmptyDisplayText" until a picker writes into its "InputText".
    static TextMeshProUGUI DateOrTime(Reports reports, string name, string empty, out Button button)
    {
        button = Add<Button>(reports.gameObject, name);
        Label(button.gameObject, "EmptyDisplayText", empty);
        TextMeshProUGUI text = Label(button.gameObject, "InputText", "");
        // Returning the label, not the button, lets the caller store the text a picker will write,
        // while the out parameter keeps the button.
        text.gameObject.SetActive(false);
        return text;
    }

    static void Hint(InputFieldTMProUGUI field, string text)
    {
        // The placeholder holds the hint, and the field's text object starts inactive.
        field.placeholder.text = text;
        field.text.gameObject.SetActive(false);
    }

    // A report window: its title (a legacy Text that LocalizeText translates) and its parts inside the content, hidden until shown.
    static void Window(PopupUI popup, string title, params Component[] parts)
    {
        Text text = Add<Text>(popup.content.gameObject, "Title");
        text.text = title;
        text.gameObject.AddComponent<LocalizeText>();
        Place(popup.content.gameObject, parts);
        // The blocker gets an Image before both it and the content are deactivated, so the window
        // starts fully hidden.
        popup.blocker.gameObject.AddComponent<Image>();
        popup.blocker.gameObject.SetActive(false);
        popup.content.gameObject.SetActive(false);
    }

    static void Place(GameObject parent, params Component[] parts)
    {
        // Passing false keeps each part's local position, rotation and scale under the new parent
        // instead of its world placement.
        foreach (Component part in parts) part.transform.SetParent(parent.transform, false);
    }

    // A picker wheel: a vertical scroll view whose content holds the items 100 apart; the item at the centre is the selection.
    static void Wheel(UIPicker picker, params string[] labels)
    {
        ScrollRect scroll = picker.gameObject.AddComponent<ScrollRect>();
        // The wheel scrolls the child named content, where the items are made.
        scroll.content = (RectTransform)Child(picker.gameObject, "content").transform;
        picker.setItems(labels.Select((text, i) =>
        {
            GameObject item = Label(scroll.content.gameObject, text, text).gameObject;
            // Item i sits at y -100 × i, so among the months March (index 2) is at -200 and
            // December (index 11) at -1100.
            item.transform.localPosition = new Vector3(0, -100 * i, 0);
            return item;
        }).ToArray());
    }
}
