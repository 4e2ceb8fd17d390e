/*
 * Builds the server picker from Config.servers and switches servers when an entry is picked. In
 * Start, each list item is named with its server id, so ItemClicked reads the id from the clicked
 * object's name. Picking a server other than the current one raises OnServerChanging, stores the
 * new id, sets the static ChangingServer flag, disconnects the SmartFox client and opens the
 * connecting screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerDropdownMenu : MonoBehaviour
{
	public event System.Action OnServerChanging;

    /// <summary>
    /// Static, so it is visible to other code after this menu is gone; Start sets it back to false.
    /// </summary>
    public static bool ChangingServer = false;

    public static string DISCONNECT_REASON = "ChangingServer";

    public GameObject MenuItemPrefab;
	public VerticalLayoutGroup ServersList;
	public TextMeshProUGUI SelectedServerText;

	private bool isOpen = false;

	public void Start()
	{
        ChangingServer = false;
		foreach (SFSConfig server in Config.servers)
		{
			GameObject listItem = GameObject.Instantiate(MenuItemPrefab);

			// Each item's handler captures its own listItem, so a click reports that item and not
			// the last one created.
			System.Action<GameObject> callback = delegate(GameObject sender)
			{
				ItemClicked(listItem);
			};

			Button serverNameButton = listItem.GetComponent<Button>();
			serverNameButton.onClick.AddListener(delegate { callback(serverNameButton.gameObject); });  
			TextMeshProUGUI text = listItem.transform.Find("Server Name").gameObject.GetComponent<TextMeshProUGUI>();
			text.text = KUtil.FixRTL(server.GetDisplayName());
			listItem.GetComponent<RectTransform>().SetParent(ServersList.GetComponent<RectTransform>(), false);
			listItem.name = server.id;
		}
		// make sure the button is displaying the correct text
		UpdateSelectedServerName();
	}

	public void ToggleMenu()
	{
		if (isOpen == true)
		{
			isOpen = false;
			ServersList.gameObject.SetActive(false);
		}
		else
		{
			isOpen = true;
			ServersList.gameObject.SetActive(true);
		}
	}

	public void ItemClicked(GameObject sender)
	{

		// Clicking the server already selected does nothing, and no disconnect happens.
		if (sender.name == Config.GetCurrentServerId())
		{
			return;
		}

        if (OnServerChanging != null)
            OnServerChanging();

		Config.SetCurrentServerId(sender.name);
        ChangingServer = true;
		Singleton<SmartFox>.Instance.client.Disconnect();
		ScreenManager.Instance.LoadConnecting();
	}

	/// <summary>
	/// Scans every server and uses the display name of the one matching the current id; if none
	/// matches, the text stays unchanged.
	/// </summary>
	public void UpdateSelectedServerName()
	{
		string currentId = Config.GetCurrentServerId();
		foreach (SFSConfig server in Config.servers)
		{
			if (server.id == currentId)
			{
				SelectedServerText.text = KUtil.FixRTL(server.GetDisplayName());
			}
		}
	}
}
