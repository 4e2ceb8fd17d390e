/*
 * Shows a sliding maintenance banner that counts down to a scheduled shutdown. Maintenance data
 * arrives as a "maintenance" object in SmartFox JSON extension responses and is written into the
 * shared info from Config.GetMaintenanceInfo. SetText is then restarted to run once a second. Each
 * run recomputes the remaining time from KUtil.Now and rebuilds the text. At zero it swaps in the
 * shutdown message and hides the banner three seconds later, and a manual close keeps the banner
 * hidden until fewer than two minutes remain.
 */
using System;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using LitJson;
using SmartFoxClientAPI;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MaintenanceNotice : MonoBehaviour
{
    public static MaintenanceNotice Instance;
    public TMPro.TextMeshProUGUI noticeTextMeshPro;
    private string noticeTextArabic;
    private string timerHoursString;
    private string timerMinutesString;
    private string timerSecondsString;
    private DateTime dateTimeNow;
    private TimeSpan timeSpan;
    private bool isClosedManually;

    public void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        noticeTextArabic = "Maintenance scheduled for {0} after".Localize();
        RegisterSFSSceneCallbacks();
        if (Config.GetMaintenanceInfo().isEnabled)
        {
            // Covers maintenance that is already enabled in Config when the scene starts.
            InvokeRepeating("SetText", 0, 1f);
            ShowNotice();
        }
    }

    void ShowNotice()
    {
        // Uses the remaining time from the last SetText run. A manually closed banner stays hidden
        // unless under two minutes remain: 0 h 1 min 59 s slides it back in, while 1 h 0 min keeps
        // it hidden.
        if (isClosedManually
            && !((int)timeSpan.TotalHours == 0 && timeSpan.Minutes < 2))
            HideNotice();
        else
        {
            transform.DOLocalMoveZ(-500, 0.3f).SetEase(Ease.InBack);
            transform.DOLocalMoveY(480, 0.3f).SetEase(Ease.InBack);
        }
    }

    void HideNotice()
    {
        transform.DOLocalMoveY(650, 0.3f).SetEase(Ease.OutBack);
    }

    void SetText()
    {
        var maintenance = Config.GetMaintenanceInfo();
        dateTimeNow = KUtil.Now;
        // A shutdown time in the past, or DateTime.MinValue when the response had none, clamps the
        // remaining time to zero, which ends the countdown on this same tick.
        if (DateTime.Compare(dateTimeNow, maintenance.shutdownDatetime) < 0)
        {
            timeSpan = maintenance.shutdownDatetime - dateTimeNow;
        }
        else
        {
            timeSpan = TimeSpan.Zero;
        }

        if ((int)timeSpan.TotalHours < 10)
            timerHoursString = " " + "hours".Localize() + " " + (int)timeSpan.TotalHours;
        else if ((int)timeSpan.TotalHours > 9)
            timerHoursString = " " + "hour".Localize() + " " + (int)timeSpan.TotalHours;

        if (timeSpan.Minutes < 10)
            timerMinutesString = " " + "minutes".Localize() + " " + timeSpan.Minutes;
        else if (timeSpan.Minutes > 9)
            timerMinutesString = " " + "minute".Localize() + " " + timeSpan.Minutes;

        if (timeSpan.Seconds < 10)
            timerSecondsString = " " + "seconds".Localize() + " " + timeSpan.Seconds;
        else if (timeSpan.Seconds > 9)
            timerSecondsString = " " + "second".Localize() + " " + timeSpan.Seconds;

        // Leading zero units are dropped, so with 0 h 0 min 42 s left only the seconds part
        // remains. The parts are joined seconds first, then minutes, then hours.
        if ((int)timeSpan.TotalHours == 0)
            timerHoursString = string.Empty;
        if ((int)timeSpan.TotalHours == 0 && timeSpan.Minutes == 0)
            timerMinutesString = string.Empty;
        // Once the countdown is exhausted, the repeating call is cancelled so the shutdown message
        // is not overwritten, and isClosedManually is reset so a later schedule shows again.
        if ((int)timeSpan.TotalHours == 0 && timeSpan.Minutes == 0 && timeSpan.Seconds == 0)
        {
            noticeTextMeshPro.text = maintenance.shutdownMessage.FixRTL();
            CancelInvoke("SetText");
            Invoke("HideNotice", 3);
            isClosedManually = false;
        }
        else
            noticeTextMeshPro.text = string.Format(noticeTextArabic, maintenance.downTimeLengthText.FixRTL()) + "\n" + timerSecondsString + timerMinutesString + timerHoursString;
    }

    public void CloseButton()
    {
        isClosedManually = true;
        HideNotice();
    }

    private void OnDestroy()
    {
        // The SmartFox event is static, so without this a destroyed banner would still receive
        // responses.
        UnregisterSFSSceneCallbacks();
    }


    void RegisterSFSSceneCallbacks()
    {
        SFSEvent.onExtensionResponse += OnExtensionResponse;
    }

    void UnregisterSFSSceneCallbacks()
    {
        SFSEvent.onExtensionResponse -= OnExtensionResponse;
    }

    void OnExtensionResponse(object data, string type)
    {
        if (type == "json")
        {
            JsonData responseJson = (JsonData)data;
            if (responseJson.Keys.Contains("maintenance"))
            {
                ParseMaintenanceJSON(responseJson);
            }
        }
    }

    /// <summary>
    /// Enables maintenance and overwrites the shared info field by field. A key missing from the
    /// object resets its field to null, or to DateTime.MinValue for the shutdown time. Callable
    /// directly, since it checks for the key itself.
    /// </summary>
    public void ParseMaintenanceJSON(JsonData maintenanceResponse)
    {
        if (maintenanceResponse.Keys.Contains("maintenance"))
        {
            var maintenancData = maintenanceResponse["maintenance"];
            Debug.Log("___# On extention JSON Maintenance Responce event: " + maintenancData.ToJson());

            MaintenanceInfo maintenance = Config.GetMaintenanceInfo();
            maintenance.isEnabled = true;


            if (!maintenancData.Keys.Contains("downTimeString"))
                maintenance.downTimeLengthText = null;
            else
            {
                maintenance.downTimeLengthText = maintenancData["downTimeString"].ToString();
                Debug.Log("___# downTimeString is set to: " + maintenance.downTimeLengthText);
            }

            if (!maintenancData.Keys.Contains("shutdownDatetime"))
                maintenance.shutdownDatetime = DateTime.MinValue;
            else
            {
                // Needs the exact yyyy-MM-dd HH:mm:ss form; anything else makes ParseExact throw
                // FormatException, and the timer restart below is not reached.
                maintenance.shutdownDatetime = DateTime.ParseExact(maintenancData["shutdownDatetime"].ToString(), "yyyy-MM-dd HH:mm:ss",
                                              CultureInfo.InvariantCulture); ;
                Debug.Log("___# shutdownDatetime is set to: " + maintenance.shutdownDatetime);
            }

            if (!maintenancData.Keys.Contains("shutdownMessage"))
                maintenance.shutdownMessage = null;
            else
            {
                maintenance.shutdownMessage = maintenancData["shutdownMessage"].ToString();
                Debug.Log("___# shutdownMessage is set to: " + maintenance.shutdownMessage);
            }

            if (maintenancData.Keys.Contains("platforms"))
            {
                // Entries are appended to the existing list without clearing it, so repeated
                // responses add to it.
                foreach (JsonData platform in maintenancData["platforms"])
                {
                    maintenance.platforms.Add(platform.ToString());
                }
            }


            // Cancelling first keeps exactly one repeating SetText running when a response arrives
            // during an active countdown.
            CancelInvoke("SetText");
            InvokeRepeating("SetText", 0, 1f);
            ShowNotice();
        }
    }
}
