/*
 * Downloads a settings XML document, from a timestamped live address or a fixed pre-release one,
 * and copies its values into the static Config: the platform-specific SMS flag, down message and
 * version, the maintenance details and the list of online game servers. It runs as a coroutine, so
 * the caller must start it and wait for the callback. The callback gets false only when the
 * request reports an error. When skipServers is true it gets true once maintenance is read, and
 * the server list is not touched.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class RemoteConfigLoader {
  public static IEnumerator LoadRemoteConfig(Action<bool> callback, bool skipServers = false) 
  {
    // Retriving Baloot's server url to reterive baloot.xml data from.

    WWW www;

    if (ServerFetcher.isLive) {
       // The query value is built from the current time, so each live request uses a different
       // URL.
       www = new WWW("https://www.cardgames.example/baloot.xml?t=" + DateTime.Now.ToString("yyyyMMddHHmmssffff"));
    }
    else {
      www = new WWW("https://www.cardgames.example/baloot_pre/baloot.xml");
    }

    Debug.Log("___# loadRemotConfig : : Baloot.xml is being REQUESTED as url =: <" + www.url  + ">");
    yield return www;

    //If server returns an error, we report it.
    if ( www.error != null  ) {
      Debug.Log("___# loadRemotConfig : : Baloot.xml has errors, error message =: <" + www.error + ">");
      // Nothing in Config or PlayerPrefs has been changed at this point, so a failed request
      // leaves the earlier values in place.
      callback.Invoke(false);
      yield break;
    }
    //If everything went well, we continue.
    Debug.Log("___# loadRemotConfig : : Baloot.xml has been RECIEVED SUCCESSFULLY as text =: <" + www.text + ">");

    // "G" formats the local time using the current culture, so the stored string can look
    // different from one device locale to another.
    string timeNowString = DateTime.Now.ToString("G");

    PlayerPrefs.SetString("DateSince_Latest_Baloot.XML" , timeNowString ) ;

    XmlDocument xmlDoc = new XmlDocument();
    // With no resolver, the parser does not fetch external DTDs or entities named in the document.
    xmlDoc.XmlResolver = null;
    xmlDoc.LoadXml(www.text);

    string smsSubscriptionEnabledPath;
    string downPath;
    string versionPath;
    // Only iOS and Android have their own branches; every other platform, including the editor,
    // reads the "default" nodes.
    if (Application.platform == RuntimePlatform.IPhonePlayer) {
      smsSubscriptionEnabledPath = "//settings/ios/sms";
      downPath = "//down/ios";
      versionPath = "//version/ios";
    } else if (Application.platform == RuntimePlatform.Android) {
      smsSubscriptionEnabledPath = "//settings/android/sms";
      downPath = "//down/android";
      versionPath = "//version/android";
    } else {
      smsSubscriptionEnabledPath = "//settings/default/sms";
      downPath = "//down/default";
      versionPath = "//version/default";
    }

    XmlNode smsSubscriptionEnabledNode = xmlDoc.SelectSingleNode(smsSubscriptionEnabledPath);
    // Only text exactly equal to "1" turns SMS on; a missing node or any other text turns it off.
    Config.isSMSSubscriptionEnabled = smsSubscriptionEnabledNode != null && smsSubscriptionEnabledNode.InnerText == "1";

    XmlNode downMessageNode = xmlDoc.SelectSingleNode(downPath);
    if (downMessageNode == null) {
      Config.downMessage = null;
    } else {
      Config.downMessage = downMessageNode.InnerText;
    }
    XmlNode newVersionNode = xmlDoc.SelectSingleNode(versionPath);
    if (newVersionNode == null) {
      Config.NewVersion = null;
    } else {
      Config.NewVersion = newVersionNode.InnerText;
    }

    XmlNode maintenanceNode = xmlDoc.SelectSingleNode("//maintenance");
    MaintenanceInfo maintenanceInfo = Config.GetMaintenanceInfo();
    if (maintenanceNode == null) {
      // Only the presence of a maintenance element turns maintenance on; its contents do not
      // affect this.
      maintenanceInfo.isEnabled = false;
    } else {
      maintenanceInfo.isEnabled = true;
      XmlNode downTimeLengthText = maintenanceNode.SelectSingleNode("//downTimeString");
      if (downTimeLengthText == null) {
        maintenanceInfo.downTimeLengthText = null;
      } else {
        maintenanceInfo.downTimeLengthText = downTimeLengthText.InnerText;
      }
      XmlNode shutdownDatetime = maintenanceNode.SelectSingleNode("//shutdownDatetime");
      if (shutdownDatetime == null) {
        maintenanceInfo.shutdownDatetime = DateTime.MinValue;
      } else {
        // The text must match the exact pattern, for example "2030-01-02 03:04:05", or ParseExact
        // throws; a missing node gives DateTime.MinValue.
        maintenanceInfo.shutdownDatetime = DateTime.ParseExact(shutdownDatetime.InnerText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
      }
      XmlNode shutdownMessage = maintenanceNode.SelectSingleNode("//shutdownMessage");
      if (shutdownMessage == null) {
        maintenanceInfo.shutdownMessage = null;
      } else {
        maintenanceInfo.shutdownMessage = shutdownMessage.InnerText;
      }
      // The list is emptied first so the servers from earlier loads are not kept.
      maintenanceInfo.servers.Clear();
      // This relative path matches only server elements under a servers child of the maintenance
      // node.
      XmlNodeList serverNodes = maintenanceNode.SelectNodes("servers/server");
      foreach (XmlElement serverNode in serverNodes) {
        maintenanceInfo.servers.Add(serverNode.InnerText);
      }
    }

    if (skipServers) {
      callback.Invoke(true);
      yield break;
    }

    string languageConstantsUrl = xmlDoc.SelectSingleNode("//languageConstantsUrl").InnerText;
    Uri uri = new Uri(languageConstantsUrl);
    // For path segments "/", "a/", "b/", "c.xml", dropping the last segment and joining gives
    // "/a/b/". The result is the scheme and authority followed by that path.
    string webUrl = uri.Scheme + "://" + uri.Authority + string.Join(string.Empty, uri.Segments.Take(uri.Segments.Count() - 1).ToArray());
    // This drops the trailing slash, which leaves the scheme and authority followed by "/a/b".
    webUrl = webUrl.Substring(0, webUrl.Length - 1);
    // Update the server list.
    foreach (XmlElement server in xmlDoc.SelectNodes("//config/servers/server")) {
      SFSConfig sfsConfig = new SFSConfig();
      sfsConfig.id = server.SelectSingleNode("id").InnerText;
      sfsConfig.name = server.SelectSingleNode("name").InnerText;
      // Empty users text marks the server offline and sets its count to 0; any other text must
      // parse as an int.
      sfsConfig.isOffline = server.SelectSingleNode("users").InnerText == string.Empty;
      sfsConfig.users = sfsConfig.isOffline ? 0 : int.Parse(server.SelectSingleNode("users").InnerText);
      sfsConfig.maxUsers = int.Parse(server.SelectSingleNode("maxusers").InnerText);
      sfsConfig.ip = server.SelectSingleNode("ip").InnerText;
      sfsConfig.port = int.Parse(server.SelectSingleNode("port").InnerText);
      sfsConfig.zone = server.SelectSingleNode("zone").InnerText;
      sfsConfig.defaultRoomName = server.SelectSingleNode("defaultRoom").InnerText;
      sfsConfig.xtName = server.SelectSingleNode("xtName").InnerText;
      sfsConfig.xtZoneName = server.SelectSingleNode("xtZoneName").InnerText;
      sfsConfig.xtScript = server.SelectSingleNode("xtScript").InnerText;
      sfsConfig.webUrl = webUrl;

      // Only servers that IsOnline accepts are appended, and they go onto the existing
      // Config.servers list.
      if (sfsConfig.IsOnline()) {
        Config.servers.Add(sfsConfig);
      }
    }
    callback.Invoke(true);
  }
}
