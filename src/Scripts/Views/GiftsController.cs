/*
 * Runs the in-game gift panel. Once the store has loaded, it fills a grid with one tile per
 * non-advertisement gift, tracks the selected tile and enables whichever send buttons the coin
 * balance covers. Sending buys the item through Store.BuyItem for the chosen recipients and, on
 * success, sends the SmartFox extension a notify_gift message. Gift events returned through
 * onExtensionResponse become gift animations in each receiver's user box, or a broadcast when the
 * sender is -1. The isSending flag, shared by both send paths, blocks a second purchase until the
 * first callback returns.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class GiftsController : MonoBehaviour {
	public static GiftsController Instance;

	public GameObject GiftUIElementPrefab, GiftsGrid;
	public Button SendButton, SendForAllButton;
	public TMPro.TextMeshProUGUI playerCoins;
	public Transform serverBroadcastPoint;
	public GameObject broadcastMessageBox;
	public TMPro.TextMeshProUGUI broadcastMessage;

	private GiftUIElement activeGift;
	private Inventory inventory;
	private Player selectedPlayer;
	private bool isSending;

	void Awake() {
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		// If the store is not ready yet, StoreWait runs Initialize on the StoreLoaded event and
		// then unsubscribes itself.
		if (Store.IsLoaded) {
			Initialize();
		} else {
			Store.StoreLoaded += StoreWait;
		}
	}

	/// <summary>
	/// Removing a handler that was never added is harmless in C#, so this works whether or not
	/// Initialize ran.
	/// </summary>
	void OnDestroy() {
		SmartFoxClientAPI.SFSEvent.onExtensionResponse -= OnExtensionResponse;
		Store.StoreLoaded -= StoreWait;
	}

	void StoreWait() {
		Initialize();
		Store.StoreLoaded -= StoreWait;
	}

	private void Initialize() {
		SendButton.interactable = false;
		SendForAllButton.interactable = false;

		List<StoreItem> items = Store.GetCategoryItems(CATEGORY_TYPE.GIFTS)
			.Where(i => i.IsAdvertisement == false).ToList();

		foreach (StoreItem item in items) {
			GameObject go = Instantiate(GiftUIElementPrefab);

			GiftUIElement element = go.GetComponent<GiftUIElement>();

			go.transform.SetParent(GiftsGrid.transform, false);

			int price = item.VirtualPrice;

			// The image arrives later through a callback, by which time the panel or tile may be
			// destroyed. Unity's overloaded == reports destroyed objects as null, so the callback
			// then does nothing.
			Singleton<ImageCacher>.Instance.LoadItemImage(item.Id, ImageCacher.ImageType.StoreImage, delegate(Sprite sprite) {
				if (this == null || go == null) {
					return;
				}

				go.GetComponent<GiftUIElement>().Populate(price, sprite);
			});

			element.GiftStoreItem = item;
			go.name = item.Name;
		}

		inventory = UserInfo.Invenotry;
		playerCoins.text = inventory.OwnedAces + "";

		// Subscribing only here means server gift events are ignored until the store has loaded.
		SmartFoxClientAPI.SFSEvent.onExtensionResponse += OnExtensionResponse;
	}

	public void GiftUIElelemntClicked(GiftUIElement giftUI) {
		if (activeGift != null) {
			activeGift.highlight.SetActive(false);
		}

		giftUI.highlight.SetActive(true);

		activeGift = giftUI;
		UpdateBuyingButtons();
	}

	/// <summary>
	/// This needs a selected gift and the inventory set in Initialize. Send-for-all costs the price
	/// times the number of players with a nonzero int id. Example: for a 50-coin gift, 3 such
	/// players and 120 coins, Send is enabled and Send-for-all is not, because 150 &gt; 120.
	/// </summary>
	public void UpdateBuyingButtons() {
		int playerCount = KGame.Instance.players.Where(p => p.getIntId() != 0).Count();

		if (activeGift.GiftStoreItem.VirtualPrice <= inventory.OwnedAces) {
			SendButton.interactable = true;
		} else {
			SendButton.interactable = false;
		}

		if (activeGift.GiftStoreItem.VirtualPrice * playerCount <= inventory.OwnedAces) {
			SendForAllButton.interactable = true;
		} else {
			SendForAllButton.interactable = false;
		}
	}

	public void Show(int playerIndex) {
		// FirstOrDefault leaves selectedPlayer null when no player has that index. Show and Hide
		// both tween the panel over 0.5 s and differ only in the target y value.
		selectedPlayer = KGame.Instance.players.Where(p => p.index == playerIndex).FirstOrDefault();

		this.gameObject.transform.DOMove(new Vector3(0, -337, -400), 0.5f, false).SetEase(Ease.Linear);
	}

	public void Hide() {
		this.gameObject.transform.DOMove(new Vector3(0, -900, -400), 0.5f, false).SetEase(Ease.Linear);
	}

	public void GiftSent(int giftID, int senderID, int[] usersIDs) {
		foreach (int id in usersIDs) {
			ShowGift(giftID, senderID, id);
		}
	}

	public void ShowGift(int giftID, int senderID, int receiverID) {
		Player receiver = KGame.Instance.players.Where(p => p.getIntId() == receiverID).FirstOrDefault();
		Player sender = KGame.Instance.players.Where(p => p.getIntId() == senderID).FirstOrDefault();

		if (receiver != null && sender != null) {
			receiver.userbox.giftsShowcase.QueueGift(giftID, sender.userbox.giftsButton.transform, -1L);
		}
	}

	public void Send() {
		// The balance is checked again because the button state can be stale. isSending stays true
		// until the purchase callback runs, whatever its result.
		if (isSending || activeGift.GiftStoreItem.VirtualPrice > inventory.OwnedAces) {
			return;
		}

		isSending = true;

		Store.BuyItem(activeGift.GiftStoreItem.Id, delegate(StoreResponse response) {
			isSending = false;

			if (response.Error == null) {
				Hide();
				playerCoins.text = inventory.OwnedAces + "";
				NotifyServer(response.Item.Id, response.Recipients);
				UpdateBuyingButtons();
			}
		}, new string[] { selectedPlayer.GetUserDbId() });

		// Tracked as soon as the request is made, before the purchase result is known.
		KUtil.TrackEvent("Currency", "Send Gift", activeGift.GiftStoreItem.Name, activeGift.GiftStoreItem.VirtualPrice);
	}

	public void SendForAll() {
		if (isSending) {
			return;
		}

		isSending = true;

		List<string> recipients = new List<string>();

		foreach (Player p in KGame.Instance.players) {
			// Recipients are every player whose database id is not "AI".
			if (p.GetUserDbId() != "AI") {
				recipients.Add(p.GetUserDbId());
			}
		}

		Store.BuyItem(activeGift.GiftStoreItem.Id, delegate(StoreResponse response) {
			isSending = false;

			if (response.Error == null) {
				Hide();
				playerCoins.text = inventory.OwnedAces + "";
				NotifyServer(response.Item.Id, response.Recipients);
				UpdateBuyingButtons();
			}
		}, recipients.ToArray());

		int playerCount = KGame.Instance.players.Where(p => p.getIntId() != 0).Count();
		KUtil.TrackEvent("Currency", "Send Gift", activeGift.GiftStoreItem.Name, activeGift.GiftStoreItem.VirtualPrice * playerCount);
	}

	public void NotifyServer(int giftID, int[] recipients) {
		Hashtable param = new Hashtable();
		param.Add("item_id", giftID);
		param.Add("recipients", recipients);

		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "notify_gift", param, "json");
	}

	private void OnExtensionResponse(object data, string type) {
		if (type == "str") {
			string json = data.ToString();
			// Only the text before the first protocol separator character is parsed as JSON.
			json = json.Split(Singleton<SmartFox>.Instance.client.GetRawProtocolSeparator().ToCharArray())[0];
			JsonData jsonData = JsonMapper.ToObject(json);

			switch (JSONUtil.Get(jsonData, "_cmd", string.Empty)) {
			case "gift":
				int itemId = int.Parse(jsonData["item_id"].ToString());
				int senderId = int.Parse(jsonData["sender"].ToString());
				int[] recipients = new int[jsonData["recipients"].Count];
				for (int i = 0; i < jsonData["recipients"].Count; i++) {
					recipients[i] = int.Parse(jsonData ["recipients"] [i].ToString());
				}

                // A sender of -1 marks a server-originated gift, which is shown to every player
                // instead of coming from one sender.
                if (senderId == -1)
                {
                    AdvertiseGifts(itemId);
                }
                else
                {
                    GiftSent(itemId, senderId, recipients);
                }

				break;
			}
		}
	}

	public void AdvertiseGifts(int giftId)
	{
		StoreItem item = Store.GetStoreItem(giftId);

		foreach (Player player in KGame.Instance.players.Where(p => p.getIntId() != 0))
		{
			player.userbox.giftsShowcase.QueueGift(giftId, serverBroadcastPoint, -1L);
		}
        
		// Both tweens start now, but the second waits 8 s, so the box slides in over 0.75 s,
		// stays, then slides off.
		if (item.Description != string.Empty)
		{
			this.broadcastMessageBox.transform.DOMove(new Vector3(192f, 315f, -400f), 0.75f).SetEase(Ease.Linear);
			this.broadcastMessageBox.transform.DOMove(new Vector3(900f, 315f, -400f), 0.75f).SetEase(Ease.Linear).SetDelay(8);

			this.broadcastMessage.text = KUtil.FixArabicWithNoRTL(item.Description);
		}
	}
}
