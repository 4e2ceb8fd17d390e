/*
 * Message popup that sets its label, shows itself and then sizes its container to fit the rendered
 * text. Instance holds the most recently awakened popup. OK closes it only while hideable is true.
 * Close sets hideable back to true, so each unhideable popup must set it to false again.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessagePopupUGUI : PopupUI
{
    public TextMeshProUGUI MessageLabel;

    public Button OKButton;
    public Image container;

    protected bool isShown = false;
    public string TestPopupString;

    public bool hideable = true;

    public static MessagePopupUGUI Instance { get; set; }

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        OKButton.onClick.AddListener(OnOKClick);
    }

    public void Popup(string message, bool isLanguageConstant = true)
    {
        if (isLanguageConstant)
            MessageLabel.text = KUtil.Localize(message);
        else
            MessageLabel.text = message;

        gameObject.SetActive(true);

        Show();

        // Refreshes the text mesh so the bounds measured below match the new message.
        MessageLabel.ForceMeshUpdate();
        float w = MessageLabel.bounds.max.x - MessageLabel.bounds.min.x;
        float h = MessageLabel.bounds.max.y - MessageLabel.bounds.min.y;

        // Padding is 40 wide and 30 high, and each dimension is capped at 600. For example, text
        // 300 by 100 gives 340 by 130, and text 800 by 100 gives 600 by 130. Text over 600 tall
        // but at most 600 wide is not capped.
        if (w > 600 && h > 600)
        {
            container.rectTransform.sizeDelta = new Vector2(600, 600);
        }
        else if (w > 600)
        {
            container.rectTransform.sizeDelta = new Vector2(600, h + 30);
        }
        else
        {
            container.rectTransform.sizeDelta = new Vector2(w + 40, h + 30);
        }

        isShown = true;
    }

    [ContextMenu("test message popup")]
    public void TestPopup()
    {
        Popup(TestPopupString, false);
    }

    public void OnOKClick()
    {
        if (hideable)
        {
            Close();
        }
    }

    public void Close()
    {
        isShown = false;
        hideable = true;
        gameObject.SetActive(false);
    }

    public bool IsShown()
    {
        return isShown;
    }
}
