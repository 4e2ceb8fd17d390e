/*
 * Exit popup offering quit or logout. Logout turns off autoconnect and deletes the saved login,
 * avatar, card-back and referral prefs. It also clears the SmartFox autologin credentials and the
 * user id, disconnects, and loads the login screen. Awake keeps the first instance and destroys
 * any later ones.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ExitPopup : PopupUI
{
    public static ExitPopup Instance { get; set; }

    void Awake()
    {
        base.Awake();

        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void OnButtonCloseAppClick()
    {
        Application.Quit();
    }

    public void OnButtonLogoutClick()
    {
        Config.autoconnect = false;
        PlayerPrefs.DeleteKey("Login");
        PlayerPrefs.DeleteKey("Password");
        Store.IsLoaded = false;
        PlayerPrefs.DeleteKey("AvatarURL");

        KUtil.TrackEvent("Settings", "LogoutClicked", string.Empty, 0);
        PlayerPrefs.DeleteKey("CardBackDesign");

        PlayerPrefs.DeleteKey("UserAReferralId");
        PlayerPrefs.DeleteKey("UserBReferralId");
        PlayerPrefs.DeleteKey("ReferralResponseNotCompleted");

        // These are cleared on the current SFS config as well as in the prefs, so neither place
        // keeps the old login.
        Config.GetCurrentSFS().autologin = string.Empty;
        Config.GetCurrentSFS().autopassword = string.Empty;
        UserInfo.DBId = 0;
        Singleton<SmartFox>.Instance.client.Disconnect();
        ScreenManager.Instance.LoadLogin();
    }
}
