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
        Engine.Fill(login);
        LoginTutorial(canvas);
    }
}
