// The scenes: each builder creates a scene's root objects with their scripts, as the scene file would. The engine fills every
// empty serialized field with a child named after it; a builder sets only what that cannot know.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public static partial class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("-1 Intilaizer", Initializer);
        Engine.RegisterScene("00 Fetch Servers", FetchServers);
        Engine.RegisterScene("02 Login", Login);
        Engine.RegisterScene("03 Register", RegisterScreen);
        Engine.RegisterScene("04 Menu", Menu);
        Engine.RegisterScene("05 Game", Game);
        Engine.RegisterScene("06 Forgot Password", ForgotPassword);
        Engine.RegisterScene("11 Settings", Settings);
        Engine.RegisterScene("12 Subscription", Subscription);
        Engine.RegisterScene("13 Store", Store);
        Engine.RegisterScene("14 Cancel Subscription", CancelSubscription);
    }

    // Hooks that the other scene files fill in.
    static partial void InitializerLogging(GameObject root);
    static partial void InitializerServices(GameObject root);

    // ---- -1 Intilaizer: the first scene, with the objects that live through every scene ----
    static void Initializer()
    {
        GameObject root = Root("Initializer", typeof(ToScene00));
        InitializerLogging(root);
        InitializerServices(root);
    }

    // ---- helpers ----
    static GameObject Root(string name, params Type[] components) => new GameObject(name, components);

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static T Add<T>(GameObject parent, string name = null) where T : Component => Child(parent, name ?? typeof(T).Name, typeof(T)).GetComponent<T>();

    /// <summary>A popup as Unity scenes hold them: its own objects inside its content, content and blocker hidden until shown
    /// (set: what the scene sets before the rest is filled, e.g. a reference to another popup).</summary>
    static T Popup<T>(GameObject parent, string name = null, Action<T> set = null) where T : PopupUI
    {
        T popup = Add<T>(parent, name);
        set?.Invoke(popup);
        Engine.Fill(popup);
        foreach (Transform child in popup.transform)
            if (child != popup.content && child != popup.blocker) child.SetParent(popup.content, false);
        popup.content.gameObject.SetActive(false);
        if (popup.blocker != null) popup.blocker.gameObject.SetActive(false);
        return popup;
    }

    // A button with its label that calls this, as wired in the inspector.
    static Button Pressing(GameObject go, string text, UnityAction action)
    {
        Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
        button.onClick.AddListener(action);
        Label(go, "Text", text);
        return button;
    }

    static Button MenuButton(GameObject parent, string name, string text, UnityAction action) => Pressing(Child(parent, name), text, action);

    static TextMeshProUGUI Label(GameObject parent, string name, string text)
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>(parent, name);
        label.text = text;
        return label;
    }

    // ---- 00 Fetch Servers ----
    static void FetchServers()
    {
        GameObject canvas = Root("Canvas");
        ServerFetcher fetcher = Root("ServerFetcher", typeof(ServerFetcher)).GetComponent<ServerFetcher>();
        Engine.Fill(fetcher);
        fetcher.canvas = canvas;
        Label(fetcher.loading, "Text", "Loading...");
        fetcher.logoObject.transform.SetParent(canvas.transform, false);
        fetcher.infoObject.transform.SetParent(canvas.transform, false);
        fetcher.errorMessage.transform.SetParent(fetcher.errorContainer.transform, false);
        fetcher.tryAgainButton.transform.SetParent(fetcher.errorContainer.transform, false);
        Label(fetcher.tryAgainButton.gameObject, "Text", "Try again");
        fetcher.errorContainer.SetActive(false);
        fetcher.statusMessage.gameObject.SetActive(false);
        fetcher.tryAgainButton.gameObject.SetActive(false);
        LogoScript logo = fetcher.logoObject.AddComponent<LogoScript>();
        logo.mPopup = Popup<MessagePopupUGUI>(canvas, "MessagePopup");
        fetcher.logoObject.AddComponent<Button>().onClick.AddListener(logo.EE_GoLive_Activate);
        Popup<NewVersionPopup>(canvas);
        Popup<DownPopup>(canvas);
    }
}
