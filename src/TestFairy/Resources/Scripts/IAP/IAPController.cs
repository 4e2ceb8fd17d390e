using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using LitJson;


/// <summary>
/// IAP Controller refine. The class flow is derived from:
/// http://docs.unity3d.com/Documentation/Manual/UnityIAPPurchasing.html
/// http://forum.unity3d.com/threads/191749-Official-IAP-plugin-(Free-Now)?page=27&p=2797961#post2797961
/// The Store ids are set to the App Group Item ID of Itunes Connect and the normalized id for google play store. 
/// Furture products can be added accordingly
/// For testing the products make sure you add test account id and other settings. Find out the link in the opening comment 
/// </summary>
public class IAPController : MonoBehaviour, IStoreListener
{
    #region @IAP Controller Initialize

    /// <summary>
    /// Create a singleton class from IAp Controller 
    /// </summary>
    public static IAPController Instance = null;

    /// <summary>
    /// The first instance survives scene loads. Any later copy is destroyed before it can start a
    /// second initialization.
    /// </summary>
    void Start()
    {

        // Check forma a singleton object and if so then destroy the object
        if (Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        // Initiate a store controller for the very first iteration
        if (m_StoreController == null)
        {
            // The store references are static, so they outlive the instance. Initialization runs
            // only while they are unset.
            InitializePurchasing();
        }


        // Dont destroy the IAP on loading new Scene
        DontDestroyOnLoad(gameObject);
        // Making Static Instance
        Instance = this;

    }

    #endregion

    #region @IAP Controller Delegates

    // == Delegates for IAP response == //
    public delegate void IAPAction(string productID);
    public event IAPAction OnIAPPurchaseComplete;

    public delegate void IAPFailure(string productID, string error);
    public event IAPFailure OnIAPPurchaseFailed;

    // == Delegates for IAP response == //

    #endregion

    #region @IAP Controller Constants

    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    public const string USER_CANCLLED = "UserCancelled";

    //// == IAP Item Constants

    // == Subscription Constants == //
    public const string SUBSCRIPTION_7_ID = "com.norsatra.kammelna.week";
    public const string SUBSCRIPTION_30_ID = "com.norsatra.kammelna.month";
    public const string SUBSCRIPTION_360_ID = "com.norsatra.kammelna.year";

    //@ Coins
    public const string COINS_600 = "com.kammelna.600gold";
    /// <summary>
    /// IsCoinItem treats any ID containing "gold" as coins, so subscription IDs must not contain
    /// it.
    /// </summary>
    public const string COINS_1600 = "com.kammelna.1600gold";
    public const string COINS_4500 = "com.kammelna.4500gold";
    public const string COINS_12000 = "com.kammelna.12000gold";

    //@ Post IAP Request check
    private static Action<bool> postRequestCheck;

    #endregion

    #region @ Store Initialization 

    public void InitializePurchasing()
    {
        // Check if already initialized
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        // Make sure each added product to match with the product id specified in the store
        builder.AddProduct(SUBSCRIPTION_7_ID, ProductType.Subscription);
        builder.AddProduct(SUBSCRIPTION_30_ID, ProductType.Subscription);
        builder.AddProduct(SUBSCRIPTION_360_ID, ProductType.Subscription);

        builder.AddProduct(COINS_600, ProductType.Consumable);
        builder.AddProduct(COINS_1600, ProductType.Consumable);
        builder.AddProduct(COINS_4500, ProductType.Consumable);
        builder.AddProduct(COINS_12000, ProductType.Consumable);


        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);

    }

    #endregion

    /// <summary>
    /// Both references are set together only in OnInitialized, so this stays false after
    /// OnInitializeFailed.
    /// </summary>
    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.

            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold Buy!
            // If not, log relevatnt details here

            if (product != null && product.availableToPurchase)
            {
                // The outcome arrives later in ProcessPurchase or OnPurchaseFailed, not here.
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }

        }
        // Otherwise ...
        else
        {
            // ... report the product look-up failure situation
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    /// <summary>
    /// Restores the purchases. This method should be used always for restoring the purchase
    /// With android, it auto restores the purchases during init, hence directly success can be called
    /// </summary>
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting for initialization or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");


            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.


            apple.RestoreTransactions((result) =>
            {
                if (result)
                {
                    Debug.Log("Restore Purchases succeeded, Processing existing purchases");

                }
                else
                {
                    Debug.Log("Restore Purchases failed!");
                }
            });
        }

        // Otherwise ...
        else
        {
            // ... we are not running on an Apple device. No work is necessary to restore purchase...log details
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    #region IStoreListener methods

    //  == API's for Unity Store Callbacks == //
    // These API's are release at the time the store initialization is complete; It determines weather it is successfull or failure.
    //  == API's for Unity Store Callbacks == //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("IAP initialized successfully");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        // On iPhone, restored transactions come back through ProcessPurchase and are validated by
        // the server like new purchases.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            RestorePurchases();
        }
    }
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Called when a purchase is completed.
    /// 
    /// The receipt payload is sent to the server for validation and the purchase is tracked.
    /// The pending transaction is confirmed once the server has validated the receipt.
    /// </summary>
    /// <param name="args">The received PurchaseEventArgs eventArgs. </param>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        //@ Validate Purchase
        string receipt = ExtractPayload(args.purchasedProduct.receipt);
        // Starts a coroutine and returns at once. The receipt is confirmed later, from the
        // coroutine.
        ValidateReceipt(receipt, args.purchasedProduct.definition.id);
        TrackPurchase(args);
        // Pending keeps the transaction open in the store until ConfirmPendingPurchase runs after
        // the server accepts the receipt. An unconfirmed purchase is delivered to ProcessPurchase
        // again on a later initialization.
        return PurchaseProcessingResult.Pending;

    }

    /// <summary>
    /// Thsi method is invoked when a purchase fails
    /// </summary>
    /// <param name="product"></param>
    /// <param name="failureReason"></param>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        //An item purchase failed
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));

        if (OnIAPPurchaseFailed != null)
        {
            OnIAPPurchaseFailed(product.definition.id, failureReason.ToString());
        }

    }

    #endregion


    /// <summary>
    /// Requires initialization, because m_StoreController is used without a check. Returns null for
    /// an unknown ID.
    /// </summary>
    public ProductMetadata GetProductMetadata(string productID)
    {
        Product product = m_StoreController.products.WithID(productID);
        if (product == null)
            return null;

        return m_StoreController.products.WithID(productID).metadata;
    }


    #region Receipt Validation

    public void ValidateReceipt(string receipt, string productId)
    {
        Debug.Log("Receipt received: \n" + receipt + " \nEnd of Receipt");
        if (IsCoinItem(productId))
        {
            StartCoroutine(WaitAndSubmitGoldReceipt(receipt, productId));
        }
        else
        {
            // Any product that is not a coin item is validated as a subscription.
            StartCoroutine(WaitAndSubmitSubscriptionReceipt(receipt, productId));
        }
    }

    private IEnumerator WaitAndSubmitGoldReceipt(string receipt, string productId)
    {
        Debug.Log("Receipt in Wait and submit : \n" + receipt + " \nEnd of Receipt");

        string userEmail = UserInfo.Email;
        string userPassword = UserInfo.Password;

        WWWForm form = new WWWForm();
        string platform = string.Empty;

        string url = Config.GetCurrentSFS().webUrl + "/?module=buy_real_item&type=json";
        form.AddField("email", userEmail);
        form.AddField("password", userPassword);
        form.AddField("item_id", productId);
        // Platforms other than Android and iPhone send an empty platform.
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = "ios";
        }
        form.AddField("platform", platform);
        form.AddField("receipt", receipt);

        WWW www = new WWW(url, form);
        yield return www;

        JsonData jsonObject = JsonMapper.ToObject(www.text);

        if (www.error != null)
        { //something wrong with the server

            if (OnIAPPurchaseFailed != null)
            {
                OnIAPPurchaseFailed(productId, www.error);
            }
        }
        else
        {
            // If error_code is missing, nothing is confirmed, so the purchase stays pending in the
            // store.
            if (jsonObject == null || jsonObject["error_code"] == null)
            { //something wrong with our validation
                if (OnIAPPurchaseFailed != null)
                {
                    OnIAPPurchaseFailed(productId, www.error);
                }
            }
            else
            {//excpected response
                Debug.Log("Expected Response");
                // error_code must be an integer string, or int.Parse throws and the purchase stays
                // pending.
                MOBILE_PAYMENT_ERROR responseStatus = MOBILE_PAYMENT_ERRORMethods.fromIntRepresentation(int.Parse(jsonObject["error_code"].ToString()));

                if (responseStatus == MOBILE_PAYMENT_ERROR.NO_ERROR)
                {
                    // Counts consecutive validation failures. It resets on each success and grows
                    // on each rejection.
                    PlayerPrefs.SetInt("MOBILE_PAYMENT_ERROR Count", 0);

                    // The store state is refreshed from the validation response body.
                    Store.UpdateStore(www.text);

                    //we refresh setting to retreive the last updates on the server ( number of coins , number of gifts, etc )
                    Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtZoneName, "rs", null, "json");

                    //consume the IAP product if it is acceptor to be used once like Gold ( not avilable in subscription )
                    // Unity API

                    m_StoreController.ConfirmPendingPurchase(m_StoreController.products.WithID(productId));
                    Debug.Log("Purchased item : " + productId + " successfully");

                    if (OnIAPPurchaseComplete != null)
                    {
                        OnIAPPurchaseComplete(productId);
                    }
                }
                else
                {
                    var counter = PlayerPrefs.GetInt("MOBILE_PAYMENT_ERROR Count", 0);
                    PlayerPrefs.SetInt("MOBILE_PAYMENT_ERROR Count", counter + 1);
                    Debug.Log(MOBILE_PAYMENT_ERRORMethods.GetErrorLanguageConstant(responseStatus));
                    // The server already handled this receipt, so the purchase is confirmed to
                    // stop the store from redelivering it. Listeners still receive a failure.
                    if (responseStatus == MOBILE_PAYMENT_ERROR.ALREADY_PROCESSED)
                    {
                        m_StoreController.ConfirmPendingPurchase(m_StoreController.products.WithID(productId));
                    }

                    if (OnIAPPurchaseFailed != null)
                    {
                        OnIAPPurchaseFailed(productId, MOBILE_PAYMENT_ERRORMethods.GetErrorLanguageConstant(responseStatus));
                    }
                }
            }
        }
    }


    private IEnumerator WaitAndSubmitSubscriptionReceipt(string receipt, string subscriptionId)
    {
        Debug.Log("realtimeSinceStartup: " + Time.realtimeSinceStartup + " seconds");

        // Subscription receipts are sent no earlier than 40 seconds after app start. Example: at
        // 12 s the wait is 28 s; at 50 s there is no wait.
        if (Time.realtimeSinceStartup < 40.0f)
        {
            Debug.Log("Need to wait a bit more: " + (40.0f - Time.realtimeSinceStartup) + " seconds");
            yield return new WaitForSeconds(40.0f - Time.realtimeSinceStartup);
        }
        else
        {
            Debug.Log("No need to wait anymore, proceed");
        }
        string platform = string.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = "ios";
        }

        Dictionary<string, int> subscriptionPrices = new Dictionary<string, int>();
        subscriptionPrices.Add(SUBSCRIPTION_7_ID, 1000);
        subscriptionPrices.Add(SUBSCRIPTION_30_ID, 3000);
        subscriptionPrices.Add(SUBSCRIPTION_360_ID, 25000);

        WWWForm form = new WWWForm();
        form.AddField("email", UserInfo.Email);
        form.AddField("transaction_receipt", receipt);
        form.AddField("platform", platform);

        WWW www = new WWW(Config.GetCurrentSFS().webUrl + "/?module=mobile_payment_validate2&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);
        yield return www;


        if (www.error != null)
        {//they said that the server should always answer 
            if (OnIAPPurchaseFailed != null)
            {
                OnIAPPurchaseFailed(subscriptionId, www.text);
            }
        }
        else
        {
            SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(www.text);

            if (node == null || node["error_code"] == null)
            {
                if (OnIAPPurchaseFailed != null)
                {
                    OnIAPPurchaseFailed(subscriptionId, www.text);
                }
            }
            else
            {

                // As with gold, error_code must parse as an integer.
                MOBILE_PAYMENT_ERROR responseStatus = MOBILE_PAYMENT_ERRORMethods.fromIntRepresentation(int.Parse(node["error_code"]));
                if (responseStatus == MOBILE_PAYMENT_ERROR.NO_ERROR)
                {
                    PlayerPrefs.SetInt("MOBILE_PAYMENT_ERROR Count", 0);
                    //dirty hack to refresh setting to retreice last updates
                    Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtZoneName, "rs", null, "json");
                    // Confirmed only after the server accepts the receipt. Until then the store
                    // keeps the transaction pending.
                    m_StoreController.ConfirmPendingPurchase(m_StoreController.products.WithID(subscriptionId));
                    Debug.Log("Purchased item : " + subscriptionId + " successfully");

                    if (OnIAPPurchaseComplete != null)
                    {
                        OnIAPPurchaseComplete(subscriptionId);
                    }
                }
                else
                {
                    var counter = PlayerPrefs.GetInt("MOBILE_PAYMENT_ERROR Count", 0);
                    PlayerPrefs.SetInt("MOBILE_PAYMENT_ERROR Count", counter + 1);

                    if (OnIAPPurchaseFailed != null)
                    {
                        OnIAPPurchaseFailed(subscriptionId, MOBILE_PAYMENT_ERRORMethods.GetErrorLanguageConstant(responseStatus));
                    }
                }
            }

        }
    }

    #endregion

    #region Common Methods

    public bool IsCoinItem(string productId)
    {
        // Substring match on "gold", not an exact ID comparison.
        return productId.Contains("gold");
    }

    /// <summary>
    /// Extracts the payload of the receipt.
    /// </summary>
    /// <returns>The payload.</returns>
    /// <param name="receipt">Receipt.</param>
    public string ExtractPayload(string receipt)
    {
        JsonData data = JsonMapper.ToObject(receipt);

        // The unified receipt is JSON with a "Payload" field holding the store-specific receipt,
        // which is what the server validates.
        return data["Payload"].ToString();
    }

    public void TrackPurchase(PurchaseEventArgs args)
    {

        string productId = args.purchasedProduct.definition.id;
        string transactionId = args.purchasedProduct.transactionID;
        // Coin products are tracked as "Currency" and everything else as "Subscriptions".
        string purchased = (IsCoinItem(productId)) ? "Currency" : "Subscriptions";
        string currency = args.purchasedProduct.metadata.isoCurrencyCode;
        // The localized decimal price is converted to double for tracking.
        double amount = (double)args.purchasedProduct.metadata.localizedPrice;

        KUtil.TrackPurchase(transactionId, "NONE", amount, currency, 0, 0);
        KUtil.TrackItem(transactionId, productId, productId, purchased, amount, 1, currency);

    }

    #endregion
}
