// 05 Game: the table.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    static partial void GameExtras(GameObject canvas);
    static partial void GameSupport(GameObject canvas);

    static void Game()
    {
        GameObject canvas = Root("Canvas");
        KGame game = Add<KGame>(canvas);
        Engine.Fill(game);
        GameExtras(canvas);
        GameSupport(canvas);
    }
}
