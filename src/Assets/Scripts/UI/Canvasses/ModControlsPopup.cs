/*
 * A moderator popup for one player. Popup stores the player's id and user name, shows the
 * displayed name and only the requested command buttons, then opens. Each command button sends its
 * command with the stored id and name to the current server's extension as a JSON SmartFox
 * extension message, then hides the popup.
 */
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class ModControlsPopup : PopupUI {

	public static ModControlsPopup Instance;

	public TextMeshProUGUI PlayerName;
	public Button KickButton;
	public Button ForceForfeitButton;
	public Button ForceExitButton;
	public Button BanFromRoomButton;
	public Button BanFromGameLobbyButton;
	public Button CloseButton;

	/// <summary>
	/// Both are set by Popup, so a button pressed before any Popup would send 0 and null.
	/// </summary>
	private int userId;
	private string playerUserName;

	public override void Awake() {
		base.Awake();
		Instance = this;
		KickButton.onClick.AddListener(() => SendCommand("kick_user"));
		ForceForfeitButton.onClick.AddListener(() => SendCommand("force_forfeit"));
		ForceExitButton.onClick.AddListener(() => SendCommand("force_exit"));
		BanFromRoomButton.onClick.AddListener(() => SendCommand("ban_from_room"));
		BanFromGameLobbyButton.onClick.AddListener(() => SendCommand("ban_from_lobby"));
		// Close only hides the popup and sends no command.
		CloseButton.onClick.AddListener(HidePopup);
	}

	public void Popup(int userId, string playerUserName, string displayedName, bool showKickButton, bool showForceForfeitButton,
		bool showForceExitButton, bool showBanFromRoomButton, bool showBanFromGameLobbyButton) {
		this.userId = userId;
		this.playerUserName = playerUserName;
		PlayerName.text = displayedName;
		KickButton.gameObject.SetActive(showKickButton);
		ForceForfeitButton.gameObject.SetActive(showForceForfeitButton);
		ForceExitButton.gameObject.SetActive(showForceExitButton);
		BanFromRoomButton.gameObject.SetActive(showBanFromRoomButton);
		BanFromGameLobbyButton.gameObject.SetActive(showBanFromGameLobbyButton);
		Show();
	}

	void SendCommand(string command) {
		Hashtable data = new Hashtable();
		data.Add("user_id", userId);
		data.Add("user_name", playerUserName);
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, command, data, "json");
		HidePopup();
	}
}
