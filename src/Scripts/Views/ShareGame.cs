/*
 * Shares an invitation to the current room through the Android native share sheet. Start builds
 * the message text and wires the button to Share. Share shows a loading state and, on the first
 * attempt, requests a Branch short link carrying the server id, last room id and password from
 * PlayerPrefs. On success it appends the link to the message and opens the share sheet.
 * BranchUrlAdded caches that result, so later clicks share the same text at once. A failed request
 * leaves BranchUrlAdded false, so the next click tries again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareGame : MonoBehaviour {
	public Diffusion diffusion;
	public GameObject buttonContent;
	public GameObject loadingIndicator;

	private string messageWithUrl;
	private string message;
	private string AndroidUrl;
	private string IosUrl;
	private bool BranchUrlAdded;
	
	private Button shareButton;
	private BranchUniversalObject universalObject;
	private BranchLinkProperties linkProperties;
	
	// Use this for initialization
	void Start () {
		diffusion.eventReceiver = this.gameObject;
		
		PrepareUrl();
		
		shareButton = GetComponent<Button>();
		shareButton.onClick.AddListener(Share);
	}
	
	void disableShareButton(){
		this.GetComponent<Button>().interactable = false;
		buttonContent.SetActive(false);
		loadingIndicator.SetActive(true);
	}
	
	void enableShareButton(){
		this.GetComponent<Button>().interactable = true;
		buttonContent.SetActive(true);
		loadingIndicator.SetActive(false);
	}




	public void Share(){
		disableShareButton();
		
		PrepareBranchLink();
	}
	
	void PrepareBranchLink(){

		if (!BranchUrlAdded) {
			universalObject = new BranchUniversalObject();
			universalObject.title = "دعوة للعب";
			universalObject.contentDescription =  "فتحت جلسة بلوت في تطبيق كملنا، أفضل لعبة بلوت على الإطلاق. ادخل الآن وكملنا أربعة!";
			universalObject.imageUrl = "http://www.telrazo.example/apple-touch-icon-180x180-precomposed.png";
			universalObject.metadata.Add( "linkType", "JoinRoomInvitation" );
			universalObject.metadata.Add( "server", Config.GetCurrentServerId() );
			universalObject.metadata.Add( "roomNumber", PlayerPrefs.GetInt("last_room_id").ToString() );
			universalObject.metadata.Add( "password", PlayerPrefs.GetString("last_password") );

			linkProperties = new BranchLinkProperties();
			linkProperties.feature = "Share Room";
			linkProperties.channel = "Main";
			linkProperties.tags.Add( "Share Room" );

			// The callback restores the button on both outcomes, so the loading indicator is
			// cleared after a reply.
			Branch.getShortURL(universalObject, linkProperties, (url, error) =>  {
				if (error != null) {
					Debug.LogError("Branch.getShortURL failed: " + error);
					
					enableShareButton();
					
				} else {
					Debug.Log("Branch.getShortURL url: " + url);
					
					// Appended only once, because BranchUrlAdded sends later clicks to the cached
					// branch.
					messageWithUrl += url;
					BranchUrlAdded = true;
					
					enableShareButton();

					KUtil.TrackEvent("Room", "ClickedShare", string.Empty, 0);

					Prime31.EtceteraAndroid.shareWithNativeShareIntent(messageWithUrl, string.Empty, "اختر التطبيق", null);
				}
			});
			
		} else {
			enableShareButton();
			KUtil.TrackEvent("Room", "ClickedShare", string.Empty, 0);
			
			Prime31.EtceteraAndroid.shareWithNativeShareIntent(messageWithUrl, string.Empty, "اختر التطبيق", null);
		}
	} // /PrepareBranchLink
	
	void PrepareUrl () {
		// Missing keys fall back to room 0 and an empty password.
		AndroidUrl = "http://www.telrazo.example/join/?" + Config.GetCurrentServerId() + "_" + PlayerPrefs.GetInt("last_room_id", 0).ToString() + "_" + PlayerPrefs.GetString("last_password", "");
		
		message = "فتحت جلسة بلوت في تطبيق كملنا، افضل لعبة بلوت على الاطلاق، ادخل الآن وكملنا اربعة!";
		// The trailing newline puts the short link on its own line after the message.
		messageWithUrl = message + "\n";
	}
}
