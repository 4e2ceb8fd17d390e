// 11 Settings: the account, the card-back picker, the voice actor, Google Play Games, change password, log out.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    static void Settings()
    {
        GameObject canvas = Root("Canvas");
        KSettings settings = Add<KSettings>(canvas);

        // The card-back carousel: the original design inside the scroll content; each owned design and the store card
        // are cloned beside it by KSettings.
        settings.designPicker = Add<UIPicker>(settings.gameObject, "designPicker");
        ScrollRect scroll = settings.designPicker.gameObject.AddComponent<ScrollRect>();
        scroll.horizontal = true;
        scroll.vertical = false;
        settings.designParent = Child(settings.designPicker.gameObject, "Designs");
        scroll.content = (RectTransform)settings.designParent.transform;
        SettingsCardHandler design = Add<SettingsCardHandler>(settings.designParent, "Original Design");
        design.settings = settings;
        design.imageObject = Child(design.gameObject, "imageObject", typeof(RawImage));
        Engine.Fill(design);
        CardButton(design.gameObject, "ActivateCardBack");
        settings.design = design.gameObject;
        SettingsStoreCard store = Add<SettingsStoreCard>(settings.designParent, "storeCard");
        Engine.Fill(store);
        Label(store.gameObject, "Text", "Store");
        CardButton(store.gameObject, "GoToStore");
        settings.storeCard = Engine.MakePrefab(store.gameObject);
        Engine.Fill(settings);
        foreach (GameObject indicator in new[] { design.loadingIndicator, design.chosenIndicator, design.highlightedIndicator, store.loadingIndicator })
            indicator.SetActive(false);

        Voices(canvas);
        GameServices(canvas);
        ChangePasswordPopupUI popup = ChangePassword(canvas);

        SettingsButton(settings.gameObject, "Back", "Back").onClick.AddListener(settings.OnButtonBackClick);
        SettingsButton(settings.gameObject, "Logout", "Log out").onClick.AddListener(settings.OnButtonLogoutClick);
        SettingsButton(settings.gameObject, "ChangePassword", "Change password").onClick.AddListener(() =>
        {
            popup.gameObject.SetActive(true);
            popup.Popup();
        });
    }

    // The voice actors: one button each, marked with its chosen sprite.
    static void Voices(GameObject canvas)
    {
        SettingsGameSoundToggleManager voices = Add<SettingsGameSoundToggleManager>(canvas, "Voices");
        voices.Turki = Voice(voices, "Turki");
        voices.Maan = Voice(voices, "Maan");
        voices.Majeed = Voice(voices, "Majeed");
    }

    static GameObject Voice(SettingsGameSoundToggleManager voices, string name)
    {
        GameObject voice = Child(voices.gameObject, name, typeof(Image), typeof(SettingsVoiceActorEntity), typeof(Button));
        Label(voice, "Text", name);
        voice.GetComponent<Button>().onClick.AddListener(() => voices.setDefaultVoiceActor(voice));
        return voice;
    }

    static void GameServices(GameObject canvas)
    {
        GameServicesIconAdapter services = Add<GameServicesIconAdapter>(canvas, "GameServices");
        Engine.Fill(services);
        Label(services.playGamesButton.gameObject, "Text", "Google Play Games");
        services.playGamesButton.onClick.AddListener(services.ConnectGameServices);
        SettingsButton(services.gameObject, "Leaderboard", "Leaderboard").onClick.AddListener(services.ShowLeaderboard);
    }

    // The change-password popup, hidden until the settings button shows it.
    static ChangePasswordPopupUI ChangePassword(GameObject canvas)
    {
        ChangePasswordPopupUI popup = Add<ChangePasswordPopupUI>(canvas, "ChangePasswordPopup");
        Engine.Fill(popup);
        Transform content = popup.Content.transform;
        popup.ErrorLabel.transform.SetParent(popup.ErrorContainer.transform, false);
        foreach (Component part in new Component[] { popup.ErrorContainer.transform, popup.CurrentPasswordInput, popup.NewPasswordInput, popup.NewPasswordConfirmationInput })
            part.transform.SetParent(content, false);
        SettingsButton(popup.Content, "OK", "OK").onClick.AddListener(popup.OnOKClick);
        SettingsButton(popup.Content, "Close", "Close").onClick.AddListener(popup.Close);
        popup.ErrorContainer.SetActive(false);
        popup.LoadingIndicator.SetActive(false);
        popup.gameObject.SetActive(false);
        return popup;
    }

    static Button SettingsButton(GameObject parent, string name, string text)
    {
        Button button = Add<Button>(parent, name);
        button.gameObject.AddComponent<Image>();
        Label(button.gameObject, "Text", text);
        return button;
    }

    static void CardButton(GameObject card, string handler)
    {
        card.AddComponent<Image>();
        card.AddComponent<Button>();
        card.AddComponent<OwnButton>().handler = handler;
    }

    /// <summary>A button wired in the inspector to a handler on its own object: each clone of it calls its own, as in Unity
    /// (a listener added at run time is not cloned).</summary>
    public class OwnButton : MonoBehaviour
    {
        public string handler;

        void Awake()
        {
            foreach (MonoBehaviour target in GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo method = target.GetType().GetMethod(handler);
                if (method != null) GetComponent<Button>().onClick.AddListener(() => method.Invoke(target, null));
            }
        }
    }
}
