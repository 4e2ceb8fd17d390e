/*
 * Popup telling the player they lack aces, with a confirm button that opens the Store's golden
 * cards screen through CoinsButton and a cancel button that just closes it. A static nullable
 * state shared by every instance records why it is open: either Pop method sets it to
 * GENERAL_ERROR unless a state is passed, and both buttons reset it to NO_ERROR.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class NotEnoughAcesMessagePopupUGUI : PopupUI {
    public enum ERROR_MESSAGE_POPUP_STATE
    {
        NO_ERROR = 1,
        GENERAL_ERROR,
        WAIT_SEARCHING_FOR_FRIEND_ROOM,
        WAIT_SEARCHING_FOR_PREVIOUS_ROOM

    }
    /// <summary>
    /// Static, so it is shared by all instances and persists across scene loads; it starts at
    /// NO_ERROR.
    /// </summary>
    public static ERROR_MESSAGE_POPUP_STATE? state = ERROR_MESSAGE_POPUP_STATE.NO_ERROR;

    private static ERROR_MESSAGE_POPUP_STATE? _state
    {
        get { return state; }
        set { state = value; }
    }

    public TextMeshProUGUI errorTitle;
    public TextMeshProUGUI errorBody;
    public Button confirmationButton;
    public Button cancelButton;
    Store storeScript;

	// Use this for initialization
	void Start ()
	{
        // Expects an object named Store with a Store component in the same scene; OnConfirmaton
        // calls into it.
        storeScript = GameObject.Find("Store").GetComponent<Store>();
        confirmationButton.onClick.AddListener(OnConfirmaton);
        cancelButton.onClick.AddListener(OnCancel);
	}

    [ContextMenu("popError")]
    public void PopError(string errorTitle, string errorBody, ERROR_MESSAGE_POPUP_STATE? errorState = null)
    {
        
        Debug.Log("___# popError with: \ntitle = <"+ errorTitle + ">\nbody = <" + errorBody + ">");
        if (errorState == null) {
            state = ERROR_MESSAGE_POPUP_STATE.GENERAL_ERROR;
        } else {
            state = errorState;
        }


        this.errorTitle.text = errorTitle;
        this.errorBody.text = errorBody;

        this.errorTitle.SetTranslatedTextConstant(errorTitle);
        this.errorBody.SetTranslatedTextConstant(errorBody);

        SlideFromBottom();
    }

    [ContextMenu("popQuickError")]
    public void PopQuickError(string errorMessage = null, ERROR_MESSAGE_POPUP_STATE? errorState = null)
    {
        Debug.Log("___# popQuickError with: \nMessage = <" + errorMessage + ">");
        if (errorState == null) {
            state = ERROR_MESSAGE_POPUP_STATE.GENERAL_ERROR;
        } else {
            state = errorState;
        }

        // A null message falls back to the same not_enough_aces key used for the title.
        if (errorMessage == null) {
            errorBody.text = "not_enough_aces";
        } else {
            errorBody.text = errorMessage;
        }

        
        errorTitle.SetTranslatedTextConstant("not_enough_aces");
        errorBody.SetTranslatedTextConstant(errorBody.text);

        SlideFromBottom();
    }

    public void OnConfirmaton()
    {
        storeScript.CoinsButton();
        state = ERROR_MESSAGE_POPUP_STATE.NO_ERROR;
        SlideToBottom();
    }

    public void OnCancel()
    {
        state = ERROR_MESSAGE_POPUP_STATE.NO_ERROR;
        SlideToBottom();
    }
}
