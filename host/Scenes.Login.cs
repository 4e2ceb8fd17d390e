// 02 Login: the login form, the server list and the first-run tutorial.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    static partial void LoginTutorial(GameObject canvas);

    static void Login()
    {
        GameObject canvas = Root("Canvas");
        Login login = Add<Login>(canvas);
        login.loadingText = Add<TextMeshProUGUI>(login.gameObject, "loadingText").gameObject;
        login.serverDropDownMenu = ServerList(login.gameObject);
        Engine.Fill(login);
        login.errorLabel.transform.SetParent(login.errorContainer.transform, false);
        login.errorContainer.SetActive(false);
        Pressing(login.loginButton.gameObject, "Login", login.OnLoginClick);
        Pressing(login.registerButton.gameObject, "Register", login.OnRegisterClick);
        Pressing(login.forgotPasswordButton.gameObject, "Forgot password?", login.OnforgotPasswordButtonClick);
        Popup<NewVersionPopup>(canvas);
        Popup<DownPopup>(canvas);
        LoginTutorial(canvas);
    }

    // The server dropdown: a button showing the current server that opens the list; one item per server from the prefab.
    static ServerDropdownMenu ServerList(GameObject parent)
    {
        ServerDropdownMenu menu = Add<ServerDropdownMenu>(parent, "serverDropDownMenu");
        GameObject item = Child(parent, "Server", typeof(Button), typeof(Image));
        Label(item, "Server Name", "");
        menu.MenuItemPrefab = Engine.MakePrefab(item);
        Engine.Fill(menu);
        menu.gameObject.AddComponent<Button>().onClick.AddListener(menu.ToggleMenu);
        menu.ServersList.gameObject.SetActive(false);
        return menu;
    }
}
