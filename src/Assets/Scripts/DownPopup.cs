/*
 * A singleton popup that shows a given message after KUtil.FixRTL, then opens itself.
 */
using TMPro;

public class DownPopup : PopupUI {

    public static DownPopup Instance;

    public TextMeshProUGUI MessageLabel;

    public override void Awake() {
        base.Awake();
        Instance = this;
    }

    public void Popup(string message) {
        MessageLabel.text = KUtil.FixRTL(message);
        Show();
    }
}
