/*
 * Returns the device's mobile carrier name. On Android it passes the current Unity activity to a
 * native Java helper's static getCarrierName; iOS returns an empty string, and other platforms
 * return "No Carrier".
 */
using UnityEngine;


public class CarrierProvider{

	public static string GetCarrierProviderName(){

		if (Application.platform == RuntimePlatform.Android) {

			Debug.Log("Platform Android");
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

			AndroidJavaClass carrierProvider = new AndroidJavaClass("com.ixdanix.carrierprovider.CarrierProvider");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			return carrierProvider.CallStatic<string>("getCarrierName",activity);
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer){
			 
			return "";

		}else
		{
			return "No Carrier";
		}
	
	}
}
