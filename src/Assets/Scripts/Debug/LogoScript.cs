/*
 * Counts presses on the logo, and after enough presses while not live it moves the app to the live
 * servers. It clears stored referral and card-back data, resets user and store state, and reloads
 * server fetching.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;

public class LogoScript : MonoBehaviour
{
	public MessagePopupUGUI mPopup;

    public void EE_GoLive_Activate()
    {
        StartCoroutine(GoLive_Activate());
    }

	private static int pressCount = 0;
	
    public IEnumerator GoLive_Activate()
    {
		// Only presses one to five are counted; the sixth press while not live triggers the
		// switch.
		if (pressCount < 5)
		{
	        if (!ServerFetcher.isLive)
            {
                pressCount++;
                Debug.Log("___# press count < 5 : "+pressCount);
            }
		}
        else if (!ServerFetcher.isLive)
        {
			Prime31.EtceteraAndroid.speak("Enter the void");
			mPopup.Popup("##### Enter the void #####");
            yield return new WaitForSeconds(2);

			// Rechecked after the two-second wait, because isLive may have changed in the
			// meantime.
			if (!ServerFetcher.isLive)
			{
				ServerFetcher.isLive = true;
                PlayerPrefs.DeleteKey("CardBackDesign");
				Config.autoconnect = false;
				PlayerPrefs.DeleteKey("UserAReferralId");
				PlayerPrefs.DeleteKey("UserBReferralId");
				PlayerPrefs.DeleteKey("ReferralResponseNotCompleted");
                UserInfo.DBId = 0;
			    Store.IsLoaded = false;
                ScreenManager.Instance.LoadFetchServers();
			}
        }
		else
		{
			// Once live, further presses only say that a restart is needed.
			mPopup.Popup("##### To Go Back, Restart Kammelna! #####");
		}
    }
}
