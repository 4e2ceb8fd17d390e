/*
 * Store button on the settings screen: a first tap shows the loading indicator, records index 11
 * so the store returns to settings, and loads the store.
 */
using UnityEngine;

public class SettingsStoreCard : MonoBehaviour {

	private bool isPressed;
	public GameObject loadingIndicator;
	public GameObject imageObject;
	// Use this for initialization
	void Start () {
		isPressed = false;
	
	}
	public void GoToStore () {
		if (!isPressed) {
			isPressed = true;
			loadingIndicator.SetActive (true);
			imageObject.SetActive(false);
			ScreenManager.setPreviousSceneIndex(11);
			ScreenManager.Instance.LoadStore ();

		} else {
			isPressed = false;
		}

	}

}
