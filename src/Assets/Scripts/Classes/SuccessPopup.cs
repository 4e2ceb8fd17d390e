/*
 * Success popup with a title and body. On Awake it closes whatever popup ScreenManager has open,
 * then registers itself as the static Instance; the last one to wake replaces any earlier one.
 */
using UnityEngine;
using TMPro;

public class SuccessPopup : PopupUI
{

    public static SuccessPopup Instance;

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;

    private void Awake()
    {
        base.Awake();
        if (ScreenManager.Instance != null)
        {
            ScreenManager.Instance.ClosePopup();
            Debug.Log("Closing!");
        }  
        Instance = this;
    }


    public void Close()
    {
        SlideToBottom();
    }

    /// <summary>
    /// The context menu lets the slide-in be triggered from the editor.
    /// </summary>
    [ContextMenu("Popup")]
    public void Popup()
    {
        SlideFromBottom();
    }
}
