/*
 * Asks the player to rate the app. Each answer stores a rating status in PlayerPrefs under
 * "_RatingStatus" and then closes the popup. "Yes" also opens the store page. "Ask me later" also
 * saves today's date under "DateSince_RatingReminder".
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class StoreRatingPopup : PopupUI
{
    public Button YesButton;
    public Button AskMeLaterButton;
    public RectTransform firstBlocker;
    void Start()
    {
        YesButton.onClick.AddListener(OnYesClicked);
        AskMeLaterButton.onClick.AddListener(OnAskMeLaterClicked);
    }

    private void OnYesClicked()
    {
        PlayerPrefs.SetInt("_RatingStatus", (int)RatingStatus.Accepted);

        Application.OpenURL("market://details?id=com.norsatra.kammelna");

        Close();
    }

    private void OnAskMeLaterClicked()
    {
        PlayerPrefs.SetInt("_RatingStatus", (int)RatingStatus.AskedAfter4Times);
        // Formats today's date with the "G" pattern, so the time part is midnight.
        PlayerPrefs.SetString("DateSince_RatingReminder", DateTime.Now.Date.ToString("G"));

        Close();
    }

    public void Close()
    {
        // Fades out the blocker over 1.3 seconds while the popup slides down.
        firstBlocker.FadeOut(1.3f);
        SlideToBottom();
    }
}
