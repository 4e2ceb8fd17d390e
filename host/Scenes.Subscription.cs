// 12 Subscription: the SMS code form and its success popup; 14 Cancel Subscription: what the settings' cancel button leads to.
using UnityEngine;

public static partial class Scenes
{
    static void Subscription()
    {
        GameObject canvas = Root("Canvas");
        SubscriptionSMS sms = Add<SubscriptionSMS>(canvas);
        Engine.Fill(sms);
        // The error label is moved into its container, which starts hidden.
        sms.ErrorLabel.transform.SetParent(sms.ErrorContainer.transform, false);
        sms.ErrorContainer.SetActive(false);
        Label(sms.gameObject, "Title", "Subscribe by SMS: send the code you received.");
        Label(sms.SubscribeButton.gameObject, "Text", "Subscribe");
        Label(sms.LoadingIndicator, "Text", "Loading...");
        // StorePopup gives the success popup an Image blocker; its content stays hidden until the
        // popup is shown.
        SuccessPopup success = StorePopup<SuccessPopup>(canvas);
        success.Title.text = "Subscription";
        StoreButton(success.content.gameObject, "Close", success.Close);
        // Back returns to the menu through ScreenManager's singleton.
        StoreButton(canvas, "Back", () => ScreenManager.Instance.LoadMenu());
    }

    /// <summary>
    /// No script drives this screen: it is only a title, an explanation and a Back button to the
    /// settings.
    /// </summary>
    static void CancelSubscription()
    {
        GameObject canvas = Root("Canvas");
        Label(canvas, "Title", "Cancel subscription");
        Label(canvas, "Text", "To cancel your subscription, cancel it where you subscribed: by SMS with your carrier, or in your app store's subscriptions.");
        StoreButton(canvas, "Back", () => ScreenManager.Instance.LoadSettings());
    }
}
