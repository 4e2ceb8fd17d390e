/*
 * Drives a popup offering a subscription, created lazily from the OnlyForSubscribersPopupUI
 * resource the first time Instance is read. Awake wires both buttons: Later reports and hides, and
 * Subscribe reports, asks ScreenManager to load the subscription screen, then hides, while Popup
 * reports a shown event and calls Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnlyForSubscribersPopupUI : PopupUI
{
    public Button LaterButton;
    public Button SubscribeButton;

    static OnlyForSubscribersPopupUI _instance;

    public static OnlyForSubscribersPopupUI Instance
    {
        get
        {
            // DontDestroyOnLoad keeps the one instantiated object across scene loads, so later
            // reads reuse it.
            if (_instance == null)
            {
                var go = (GameObject)Instantiate(Resources.Load("OnlyForSubscribersPopupUI"));
                _instance = go.GetComponent<OnlyForSubscribersPopupUI>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    private void Awake()
    {
        base.Awake();

        LaterButton.onClick.AddListener(OnLater);
        SubscribeButton.onClick.AddListener(OnSubscribe);
    }

    void OnLater()
    {
        KUtil.TrackEvent("OnlyForSubscribersPopup", "ClickedLater", string.Empty);
        HidePopup();
    }

    void OnSubscribe()
    {
        KUtil.TrackEvent("OnlyForSubscribersPopup", "ClickedSubscribe", string.Empty);
        ScreenManager.Instance.LoadSubscription();
        HidePopup();
    }

    public void Popup()
    {
        KUtil.TrackEvent("OnlyForSubscribersPopup", "PopupShown", string.Empty);
        Show();
    }
}
