/*
 * Popup whose OK button sends a "next" extension request on the current SmartFox connection and
 * then hides the popup; Awake stores the newest instance in Instance.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ClickAnywherePopup : PopupUI
{
    public static ClickAnywherePopup Instance;

    void Awake()
    {
        Instance = this;
    }

    public void Popup()
    {
        Show();
    }

    public void OnOKClick()
    {
        SFSConfig sfs = Config.GetCurrentSFS();
        Singleton<SmartFox>.Instance.client.SendXtMessage(sfs.xtName, "next", null, "json");

        Close();
    }

    public void Close()
    {
        HidePopup();
    }
}
