/*
 * Gathers room settings from the form and asks JoinManager to create the room. Pressing create
 * hides the form and grows a loading panel. A coroutine then waits until JoinManager can join
 * games before it reads the inputs. If creation fails, the OnCreateFailed event hides the loading
 * panel, brings the form back and shows the error. The password and seat panels slide in over the
 * form, which slides down while they are open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CreateGamePopup : PopupUI
{
    public InputField NameInput;
    public InputField PasswordInput;
    public ToggleGroup CheatingRadio;
    public ToggleGroup SpeedRadio;
    public ToggleGroup FriendlyRadio;
    public ToggleGroup Seat1Radio;
    public ToggleGroup Seat2Radio;
    public ToggleGroup Seat3Radio;
    public ToggleGroup Seat4Radio;

    public KDropMenu RankSelect;

    public GameObject RoomPassword;
    public GameObject RoomSeats;
    public GameObject LoadingBackground;
    public GameObject LoadingIndicator;
    public OnlyForSubscribersPopupUI SubscribersPopup;

    // Start is called before the first frame update
    void Start()
    {
        // A rank index of 0 is treated as 1 before it limits the rank menu.
        int minimumRank = KUtil.GetRankInt(UserInfo.Rank);
        if (minimumRank == 0)
            minimumRank++;

        RankSelect.DisableItems(minimumRank);
        // Added here and removed in OnDestroy, so the event stops calling into this popup once it
        // is destroyed.
        JoinManager.Instance.OnCreateFailed += OnCreateFailed;
    }

    void OnDestroy()
    {
        JoinManager.Instance.OnCreateFailed -= OnCreateFailed;
    }

    void OnCreateFailed(string error)
    {
        HideLoading();
        content.gameObject.SetActive(true);
        JoinManager.Instance.ErrorPopup.PopQuickError(error);
    }

    public void Popup()
    {
        SlideFromBottom();

        PasswordInput.text = string.Empty;

        // Users who have a room theme but no subscription start on cheating option 1, and
        // OnCheatingRadioChange keeps them off option 0.
        if (UserInfo.HasARoomTheme && UserInfo.SubscriptionStatus != SubscriptionStatus.Subscribed)
        {
            CheatingRadio.SetSelectedIndex(1);
        }
    }

    public void OnCreateGameClick()
    {
        LoadingBackground.gameObject.SetActive(true);
        content.gameObject.SetActive(false);
        // The loading background animates to 150 by 60 over animationSpeed, and only when that
        // finishes does the spinner show and CreateGame start.
        LoadingBackground.GetComponent<RectTransform>().Resize(new Vector2(600, 1042), new Vector2(150, 60), animationSpeed, () =>
        {
            LoadingIndicator.SetActive(true);
            StartCoroutine(CreateGame());
        });
    }

    public IEnumerator CreateGame()
    {
        // Checks once per frame with no timeout, so creation waits for as long as CanJoinGames
        // stays false.
        while (!JoinManager.Instance.CanJoinGames)
            yield return null;

        string roomName = NameInput.text;
        List<bool> seatsUsersConfig = new List<bool>();
        List<bool> seatsReplaceableConfig = new List<bool>();

        List<ToggleGroup> seats = new List<ToggleGroup>() { Seat1Radio, Seat2Radio, Seat3Radio, Seat4Radio };

        foreach (ToggleGroup seat in seats)
        {
            // Each seat adds one entry to each list, in seat order: index 0 marks a user seat,
            // index 1 a replaceable seat, and any other index is false in both lists.
            seatsUsersConfig.Add(seat.GetSelectedIndex() == 0);
            seatsReplaceableConfig.Add(seat.GetSelectedIndex() == 1);
        }

        int aiTimeConst = 2;

        // Speed index 0 gives 0, 1 gives 6, 3 gives 1, and 2 or any other index leaves the default
        // of 2.
        switch (SpeedRadio.GetSelectedIndex())
        {
            case 0:
                aiTimeConst = 0;
                break;
            case 1:
                aiTimeConst = 6;
                break;
            case 2:
                aiTimeConst = 2;
                break;
            case 3:
                aiTimeConst = 1;
                break;
        }

        KUtil.TrackEvent("Menu", "CreatedGame", string.Empty, 0);

        // The zero-based rank index is sent plus one, and cheating and friendly are true only when
        // their first option (index 0) is selected.
        JoinManager.Instance.CreateRoom(roomName, PasswordInput.text, seatsUsersConfig, seatsReplaceableConfig, RankSelect.SelectedIndex + 1, aiTimeConst, CheatingRadio.GetSelectedIndex() == 0, FriendlyRadio.GetSelectedIndex() == 0);
    }

    public void OnCheatingRadioChange()
    {
        // Choosing option 0 without a subscription switches back to option 1 and opens the
        // subscribers popup.
        if (UserInfo.HasARoomTheme && UserInfo.SubscriptionStatus != SubscriptionStatus.Subscribed && CheatingRadio.GetSelectedIndex() == 0)
        {
            CheatingRadio.SetSelectedIndex(1);
            SubscribersPopup.Popup();
        }
    }

    public void ShowPasswordModal()
    {
        content.RectSlideToBottom();
        RoomPassword.GetComponent<RectTransform>().RectSlideFromTop();
    }

    public void CancelPasswordModal()
    {
        // Cancel clears the typed password, while Accept keeps it for CreateGame to send.
        PasswordInput.text = string.Empty;
        RoomPassword.GetComponent<RectTransform>().RectSlideToTop();
        content.RectSlideFromBottom();
    }

    public void AcceptPasswordModal()
    {
        RoomPassword.GetComponent<RectTransform>().RectSlideToTop();
        content.RectSlideFromBottom();
    }

    public void ShowSeatsModal()
    {
        content.RectSlideToBottom();
        RoomSeats.GetComponent<RectTransform>().RectSlideFromTop();
    }

    public void AcceptSeatsModal()
    {
        RoomSeats.GetComponent<RectTransform>().RectSlideToTop();
        content.RectSlideFromBottom();
    }

    public void HideLoading()
    {
        LoadingBackground.gameObject.SetActive(false);
        LoadingIndicator.SetActive(false);
    }
}
