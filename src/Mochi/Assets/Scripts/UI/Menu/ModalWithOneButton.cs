/*
 * A one-button modal. Popup shows a localized title and a body localized without the RTL fix, and
 * OK hides the modal.
 */
using TMPro;
using UnityEngine.UI;

public class ModalWithOneButton : PopupUI {

    public TextMeshProUGUI Title;
    public TextMeshProUGUI Body;
    public Button OKButton;

    public override void Awake() {
        base.Awake();
        OKButton.onClick.AddListener(HidePopup);
    }

    public void Popup(string title, string body) {
        Title.text = KUtil.Localize(title);
        Body.text = KUtil.LocalizeWithNoRTL(body);
        Show();
    }
}
