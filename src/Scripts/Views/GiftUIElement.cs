/*
 * A gift tile that shows its price and image and forwards clicks to GiftsController; a quick
 * second click sends the gift.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftUIElement : MonoBehaviour {
	public StoreItem GiftStoreItem {set;get;}
	public GameObject highlight;
	public Text priceText;
	public Image image;

	private float clickTimePassed;
	private float doubleClickThreshHold = 0.3f;
	
	public void Populate(int price, Sprite sprite) {
		if (priceText != null && image != null) {
			priceText.text = price + "";
			
			image.sprite = sprite;
		}
	}

	public void OnClick() {
		GiftsController.Instance.GiftUIElelemntClicked(this);

		// clickTimePassed is only stored on a single click, so the 0.3 s window runs from the
		// first click of a pair.
		if (Time.timeSinceLevelLoad - clickTimePassed < doubleClickThreshHold) {
			GiftsController.Instance.Send();
		} else {
			clickTimePassed = Time.timeSinceLevelLoad;
		}
	}
}
