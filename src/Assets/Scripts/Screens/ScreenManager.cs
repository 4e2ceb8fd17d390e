using UnityEngine;
using UnityEngine.SceneManagement;

// Scene navigation: a persistent singleton; each LoadX logs the screen and loads its scene by name.
public class ScreenManager : Singleton<ScreenManager>
{
    private static GameObject popup;
    private static int previousSceneIndex;

    public void LoadFetchServers()
    {
        LoadScene("00 Fetch Servers");
    }

    public void LoadLogin()
    {
        LoadScene("02 Login");
    }

    // The login screen connects, and with Config.autoconnect logs in by itself.
    public void LoadConnecting()
    {
        LoadScene("02 Login");
    }

    // Back to the login screen, where the user connects again (a login screen already showing retries by itself); the
    // reason shows on a toast over it, unless the user is changing servers.
    public void LoadDisconnected()
    {
        Debug.Log("Disconnected: " + Config.disconnectReason);
        if (SceneManager.GetActiveScene().name != "02 Login")
        {
            LoadScene("02 Login");
        }
        if (!string.IsNullOrEmpty(Config.disconnectReason) && !ServerDropdownMenu.ChangingServer)
        {
            Toast.Instance.Show(Config.disconnectReason);
        }
    }

    public void LoadRegister()
    {
        LoadScene("03 Register");
    }

    public void LoadMenu()
    {
        LoadScene("04 Menu");
    }

    public void LoadGame()
    {
        LoadScene("05 Game");
    }

    public void LoadForgotPassword()
    {
        LoadScene("06 Forgot Password");
    }

    public void LoadSettings()
    {
        LoadScene("11 Settings");
    }

    public void LoadSubscription()
    {
        LoadScene("12 Subscription");
    }

    public void LoadStore()
    {
        LoadScene("13 Store");
    }

    public void LoadCancelSubscription()
    {
        LoadScene("14 Cancel Subscription");
    }

    // The popup open on the screen, which ClosePopup closes.
    public static void SetPopup(GameObject openPopup)
    {
        popup = openPopup;
    }

    public void ClosePopup()
    {
        if (popup != null)
        {
            popup.SetActive(false);
        }
        popup = null;
    }

    // Build index of the screen that opened the store (11 Settings, 13 Store).
    public static int getPreviousSceneIndex()
    {
        return previousSceneIndex;
    }

    public static void setPreviousSceneIndex(int index)
    {
        previousSceneIndex = index;
    }

    private void LoadScene(string sceneName)
    {
        GoogleAnalyticsV4.getInstance().LogScreen(sceneName);
        SceneManager.LoadScene(sceneName);
    }
}
