/*
 * A singleton popup whose label always shows the localized "A new version is available" when it
 * opens.
 */
using TMPro;

public class NewVersionPopup : PopupUI {

    public static NewVersionPopup Instance;

    public TextMeshProUGUI MessageLabel;

    public override void Awake() {
        base.Awake();
        Instance = this;
    }

    public void Popup() {
        MessageLabel.text = KUtil.Localize("A new version is available");
        Show();
    }
}
