// The popup that tells the user a new version of the game is available (the remote config's version differs).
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
