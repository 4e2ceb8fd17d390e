// 04 Menu: the lobby.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    static partial void MenuSupport(GameObject canvas);
    static partial void MenuOnboarding(GameObject canvas);
    static partial void MenuAvatar(GameObject canvas);

    static void Menu()
    {
        GameObject canvas = Root("Canvas");
        Menu menu = Add<Menu>(canvas);
        Add<JoinManager>(canvas);
        Engine.Fill(menu);
        MenuSupport(canvas);
        MenuOnboarding(canvas);
        MenuAvatar(canvas);
    }
}
