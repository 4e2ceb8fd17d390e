/*
 * Error popup that shows a title and a body, and records in the static state why it is open, so
 * other code can read it without an instance. Both pop methods set state to the state passed in,
 * or to GENERAL_ERROR when none is given. They then fill and translate the texts and slide the
 * popup up. The confirmation button resets state to NO_ERROR and slides the popup down.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ErrorMessagePopupUGUI : PopupUI
{
    private static ERROR_MESSAGE_POPUP_STATE? _state
    {
        get { return state; }
        set { state = value; }
    }

    /// <summary>
    /// Starts at NO_ERROR, and because it is static, every instance of the popup shares this one
    /// value.
    /// </summary>
    public static ERROR_MESSAGE_POPUP_STATE? state = ERROR_MESSAGE_POPUP_STATE.NO_ERROR;
    
    public TextMeshProUGUI errorTitle, errorBody;

    public Button confirmationButton;

    public enum ERROR_MESSAGE_POPUP_STATE
    {
        NO_ERROR = 1,
        GENERAL_ERROR = 2,
        WAIT_SEARCHING_FOR_FRIEND_ROOM = 3,
        WAIT_SEARCHING_FOR_PREVIOUS_ROOM = 4
    }

    // Start is called before the first frame update
    void Start()
    {
        confirmationButton.onClick.AddListener(OnConfirmaton);
    }

    [ContextMenu("popError")]
    public void PopError(string errorTitle, string errorBody, ERROR_MESSAGE_POPUP_STATE? errorState = null)
    {

        Debug.Log("___# popError with: \ntitle = <" + errorTitle + ">\nbody = <" + errorBody + ">");

        if (null == errorState)
            state = ERROR_MESSAGE_POPUP_STATE.GENERAL_ERROR;
        else
            state = errorState;

        this.errorTitle.text = errorTitle;
        this.errorBody.text = errorBody;


        this.errorTitle.SetTranslatedTextConstant(errorTitle);
        this.errorBody.SetTranslatedTextConstant(errorBody);

        SlideFromBottom();
    }

    [ContextMenu("popQuickError")]
    public void PopQuickError(string errorMessage, ERROR_MESSAGE_POPUP_STATE? errorState = null)
    {

        Debug.Log("___# popQuickError with: \nMessage = <" + errorMessage + ">");

        if (null == errorState)
            state = ERROR_MESSAGE_POPUP_STATE.GENERAL_ERROR;
        else
            state = errorState;

        // The quick variant always uses the title "Error" and puts the whole message in the body.
        errorTitle.text = "Error";
        errorBody.text = errorMessage;

        errorTitle.SetTranslatedTextConstant("Error");
        errorBody.SetTranslatedTextConstant(errorMessage);

        SlideFromBottom();
    }

    public void OnConfirmaton()
    {
        state = ERROR_MESSAGE_POPUP_STATE.NO_ERROR;
        SlideToBottom();
    }
}
