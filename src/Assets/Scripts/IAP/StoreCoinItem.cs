/*
 * Shows one coin pack's amount, store price and image in a store row, and asks the IAP controller
 * to buy that pack when BuyItem is called.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class StoreCoinItem : MonoBehaviour {
  public TMPro.TextMeshProUGUI coins;
  public TMPro.TextMeshProUGUI price;
  public Image coinsImage;
  private StoreItem currentItem;
  private Store     store;

  public void Awake() {
    // The lookup runs once in Awake, so an object named "Store" with a Store component must
    // already be in the scene.
    store = GameObject.Find("Store").GetComponent<Store>();
  }

  /// <summary>
  /// BuyItem relies on the currentItem set here, so this has to be called before the buy button is
  /// used.
  /// </summary>
  public void PopulateItems(StoreItem item) {
    currentItem   = item;
    coins.text    = item.Amount.ToString();
    var metaData  = IAPController.Instance.GetProductMetadata(item.ProductIdGlobal);
    var currencyCode = metaData.isoCurrencyCode;
    // A SAR price gets a fixed label put before it and keeps its default number format. Every
    // other currency shows two decimals with its code after the number.
    if (currencyCode == "SAR") {
      currencyCode = "س.ر";
      price.text = currencyCode + " " + metaData.localizedPrice.ToString();
    } else {
      price.text = metaData.localizedPrice.ToString("F2") + " " + currencyCode;
    }
    UIExtensions.LoadItemImage(coinsImage, item.Id, ImageCacher.ImageType.Original);
  }

  public void BuyItem() {
    store.ShowLoadingBlocker();
    IAPController.Instance.BuyProductID(currentItem.ProductIdGlobal);
  }
}
