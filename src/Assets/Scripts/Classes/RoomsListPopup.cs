/*
 * Holds the lobby's scrolling list of RoomCards and never creates more than minCountToRecycle
 * cards. Once that many exist, cards that leave the view are moved to the other end and refilled
 * with the next or previous room from JoinManager's room list. A spacer at the top stands in for
 * the height of the rooms scrolled past. Update works out the scroll direction each frame, and
 * RoomCard.OnTriggerExit2D uses it to call OnCardLeftScreen. Room events from JoinManager are
 * subscribed in Start and removed in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SmartFoxClientAPI.Requests;
using SmartFoxClientAPI.Data;

public class RoomsListPopup : PopupUI
{
    public GameObject roomCardPrefab;
    public GameObject roomsVerticalLayout;
    public GameObject roomPasswordUI;
    public InputField passwordInput;
    public ScrollRect scroller;
    List<RoomCard> RoomsCards { get; set; }
    public ScrollDirection CurrentScrollDirection { get; set; }
    public RectTransform bottomMargin;
    RoomCard roomCard;
    public LayoutElement Spacer;
    RectTransform layoutTransform;
    RectTransform SpacerRect;
    /// <summary>
    /// The most cards ever created; once the list holds exactly this many, Recycling is true.
    /// </summary>
    int minCountToRecycle = 6;
    float lastFramePostion;
    /// <summary>
    /// startingIndex and endingIndex are the indexes in JoinManager's room list of the first and
    /// last rooms shown, starting at 0 and 5.
    /// </summary>
    int startingIndex;
    int endingIndex;

    public enum ScrollDirection
    {
        UP, DOWN
    }

    bool Recycling
    {
        get
        {
            return minCountToRecycle == RoomsCards.Count;
        }
    }

    void Awake()
    {
        base.Awake();
        RoomsCards = new List<RoomCard>();
        // Builds cards from any rooms already received; Start subscribes to OnRoomsReceived for
        // rooms that arrive later.
        CreateCards();
        endingIndex = minCountToRecycle - 1;
    }

    void Start()
    {
        JoinManager.Instance.OnRoomsReceived += CreateCards;
        JoinManager.Instance.OnRoomDataChanged += RoomDataChanged;
        JoinManager.Instance.OnRoomDeleted += OnRoomDeleted;
        JoinManager.Instance.OnScoresUpdated += UpdateRoomScores;
        JoinManager.Instance.OnRoomCreated += InstantiateCardObject;
        layoutTransform = roomsVerticalLayout.GetComponent<RectTransform>();
        SpacerRect = Spacer.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Content moving up gives UP and moving down gives DOWN; when there is no movement, the last
    /// direction is kept.
    /// </summary>
    void Update()
    {
        if (layoutTransform.localPosition.y - lastFramePostion > 0)
        {
            CurrentScrollDirection = ScrollDirection.UP;
        }
        else if (layoutTransform.localPosition.y - lastFramePostion < 0)
        {
            CurrentScrollDirection = ScrollDirection.DOWN;
        }

        lastFramePostion = layoutTransform.localPosition.y;
    }

    void OnDestroy()
    {
        JoinManager.Instance.OnRoomsReceived -= CreateCards;
        JoinManager.Instance.OnRoomDeleted -= OnRoomDeleted;
        JoinManager.Instance.OnRoomDataChanged -= RoomDataChanged;
        JoinManager.Instance.OnScoresUpdated -= UpdateRoomScores;
        JoinManager.Instance.OnRoomCreated -= InstantiateCardObject;
    }

    /// <summary>
    /// Example with 20 rooms and rooms 0–5 shown: scrolling up, the top card moves to the bottom,
    /// the spacer grows by its height, the range becomes 1–6, and the card shows room 6. This stops
    /// when endingIndex reaches 19. Scrolling down reverses this until startingIndex is 0.
    /// </summary>
    public void OnCardLeftScreen(RoomCard card)
    {
        if (!Recycling)
            return;

        if (CurrentScrollDirection == ScrollDirection.UP)
        {
            if ((JoinManager.Instance.RoomsList.Count - 1) == endingIndex)
                return;

            card.rectTransform.SetAsLastSibling();
            // The spacer grows by the height of the card taken from the top, so the cards still in
            // view do not jump.
            Spacer.preferredHeight += card.layoutElement.preferredHeight;
            startingIndex++;
            endingIndex++;
            card.Refresh(JoinManager.Instance.GetRoom(endingIndex));
        }
        else
        {
            if (startingIndex == 0)
                return;

            card.rectTransform.SetAsFirstSibling();
            // The spacer is moved back above the card that was just placed first, so it stays the
            // top child; its height is clamped at 0.
            SpacerRect.SetAsFirstSibling();
            Spacer.preferredHeight -= card.layoutElement.preferredHeight;
            if (Spacer.preferredHeight < 0)
                Spacer.preferredHeight = 0f;
            startingIndex--;
            endingIndex--;
            card.Refresh(JoinManager.Instance.GetRoom(startingIndex));
        }

        // The bottom margin is kept as the last child after each move.
        bottomMargin.SetAsLastSibling();
    }

    /// <summary>
    /// Runs on Awake and on each OnRoomsReceived, but InstantiateCardObject stops adding once the
    /// cap is reached, so at most the first six rooms get cards.
    /// </summary>
    void CreateCards()
    {
        var firstRooms = JoinManager.Instance.RoomsList.Values.ToList().Take(minCountToRecycle);
        foreach (var item in firstRooms)
        {
            InstantiateCardObject(item);
        }
        bottomMargin.SetAsLastSibling();
    }

    /// <summary>
    /// Also handles OnRoomCreated; once the list is recycling, new rooms get no card here and are
    /// reached only by scrolling.
    /// </summary>
    void InstantiateCardObject(RoomData roomData)
    {
        if (Recycling)
            return;

        GameObject newRoomCard = Instantiate(roomCardPrefab);
        var card = newRoomCard.GetComponent<RoomCard>();
        card.Populate(roomData, this);
        RoomsCards.Add(card);

        newRoomCard.GetComponent<RectTransform>().SetAsFirstSibling();
        // Cards are named by their 1-based count at creation time.
        newRoomCard.gameObject.name = "Room Card " + RoomsCards.Count;
        newRoomCard.transform.SetParent(roomsVerticalLayout.transform, worldPositionStays: false);
    }

    public void RoomDataChanged(RoomData roomData)
    {
        // Only a room currently shown on a card is refreshed; other rooms are ignored.
        var card = RoomsCards.Where(c => c.RoomId == roomData.id).FirstOrDefault();

        if (card != null)
        {
            card.Refresh(roomData);
        }
    }

    public void UpdateRoomScores()
    {
        foreach (var item in RoomsCards)
        {
            item.RefreshScores();
        }
    }

    /// <summary>
    /// Deletions are ignored while recycling, so cards are removed only while the list is still
    /// below the cap.
    /// </summary>
    public void OnRoomDeleted(Room room)
    {
        if (Recycling)
            return;

        var card = RoomsCards.Where(r => r.RoomId == room.GetId()).FirstOrDefault();
        Destroy(card.gameObject);
        RoomsCards.Remove(card);
    }

    /// <summary>
    /// The requesting card is remembered so OnPasswordEntred can hand the typed text back to it.
    /// </summary>
    public void PromptPassword(RoomCard roomCard)
    {
        this.roomCard = roomCard;
        roomPasswordUI.SetActive(true);
    }

    public void OnPasswordEntred()
    {
        roomPasswordUI.SetActive(false);
        roomCard.PasswordCallback(passwordInput.text);
    }

    public void Pop()
    {
        SlideFromBottom();
    }
}
