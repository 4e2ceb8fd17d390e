// 11 Settings: the account, the card-back picker, the voice actor, Google Play Games, change password, log out.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void Settings()
    {
        GameObject canvas = Root("Canvas");
        // The fields set before Engine.Fill(settings) further down are the picker, its Designs
        // parent, the design card and the store prefab. They are no longer empty by then, so Fill
        // adds named children only for the rest.
        KSettings settings = Add<KSettings>(canvas);

        // The card-back carousel: the original design inside the scroll content; each owned design and the store card
        // are cloned beside it by KSettings.
        settings.designPicker = Add<UIPicker>(settings.gameObject, "designPicker");
        // Only horizontal scrolling is allowed, and the Designs object is the scrolled content, so
        // every card placed under it moves as one row.
        ScrollRect scroll = settings.designPicker.gameObject.AddComponent<ScrollRect>();
        scroll.horizontal = true;
        scroll.vertical = false;
        settings.designParent = Child(settings.designPicker.gameObject, "Designs");
        scroll.content = (RectTransform)settings.designParent.transform;
        SettingsCardHandler design = Add<SettingsCardHandler>(settings.designParent, "Original Design");
        design.settings = settings;
        // imageObject is set before Fill(design), so it is this child with a RawImage and Fill
        // leaves the field alone.
        design.imageObject = Child(design.gameObject, "imageObject", typeof(RawImage));
        Engine.Fill(design);
        SettingsCard(design.gameObject);
        settings.design = design.gameObject;
        SettingsStoreCard store = Add<SettingsStoreCard>(settings.designParent, "storeCard");
        Engine.Fill(store);
        Label(store.gameObject, "Text", "Store");
        SettingsCard(store.gameObject);
        settings.storeCard = Engine.MakePrefab(store.gameObject);
        Engine.Fill(settings);
        // These indicators are fields that Fill(design) and Fill(store) created, so this loop must
        // follow both; the cards start with none of them showing.
        foreach (GameObject indicator in new[] { design.loadingIndicator, design.chosenIndicator, design.highlightedIndicator, store.loadingIndicator })
            indicator.SetActive(false);

        SettingsVoices(canvas);
        SettingsGameServices(canvas);
        // The popup is built here and kept in a local so the Change password button's lambda below
        // can show it.
        ChangePasswordPopupUI popup = SettingsChangePassword(canvas);

        MenuButton(settings.gameObject, "Back", "Back", settings.OnButtonBackClick);
        MenuButton(settings.gameObject, "Logout", "Log out", settings.OnButtonLogoutClick);
        MenuButton(settings.gameObject, "CancelSubscription", "Cancel subscription", settings.LoadCancelSubscription);
        MenuButton(settings.gameObject, "ChangePassword", "Change password", () =>
        {
            // The whole popup object was deactivated when it was built, so it is switched on
            // before Popup() is called.
            popup.gameObject.SetActive(true);
            popup.Popup();
        });
    }

    // The voice actors: one button each, marked with its chosen sprite.
    static void SettingsVoices(GameObject canvas)
    {
        SettingsGameSoundToggleManager voices = Add<SettingsGameSoundToggleManager>(canvas, "Voices");
        voices.Turki = SettingsVoice(voices, "Turki");
        voices.Maan = SettingsVoice(voices, "Maan");
        voices.Majeed = SettingsVoice(voices, "Majeed");
    }

    static GameObject SettingsVoice(SettingsGameSoundToggleManager voices, string name)
    {
        GameObject voice = Child(voices.gameObject, name, typeof(Image), typeof(SettingsVoiceActorEntity), typeof(Button));
        Label(voice, "Text", name);
        // The lambda captures this call's voice object, so each of the three buttons hands
        // setDefaultVoiceActor its own object.
        voice.GetComponent<Button>().onClick.AddListener(() => voices.setDefaultVoiceActor(voice));
        return voice;
    }

    static void SettingsGameServices(GameObject canvas)
    {
        GameServicesIconAdapter services = Add<GameServicesIconAdapter>(canvas, "GameServices");
        Engine.Fill(services);
        // Pressing reuses a Button already on playGamesButton's object and adds one only if
        // GetComponent finds none, then adds the label.
        Pressing(services.playGamesButton.gameObject, "Google Play Games", services.ConnectGameServices);
        MenuButton(services.gameObject, "Leaderboard", "Leaderboard", services.ShowLeaderboard);
    }

    // The change-password popup, hidden until the settings button shows it.
    static ChangePasswordPopupUI SettingsChangePassword(GameObject canvas)
    {
        ChangePasswordPopupUI popup = Add<ChangePasswordPopupUI>(canvas, "ChangePasswordPopup");
        Engine.Fill(popup);
        Transform content = popup.Content.transform;
        popup.ErrorLabel.transform.SetParent(popup.ErrorContainer.transform, false);
        // The error container, which now holds the label, moves into Content along with the three
        // password inputs; OK and Close are also created there below.
        foreach (Component part in new Component[] { popup.ErrorContainer.transform, popup.CurrentPasswordInput, popup.NewPasswordInput, popup.NewPasswordConfirmationInput })
            part.transform.SetParent(content, false);
        MenuButton(popup.Content, "OK", "OK", popup.OnOKClick);
        MenuButton(popup.Content, "Close", "Close", popup.Close);
        popup.ErrorContainer.SetActive(false);
        popup.LoadingIndicator.SetActive(false);
        // Everything under the popup starts inactive; the Change password button in Settings turns
        // it back on.
        popup.gameObject.SetActive(false);
        return popup;
    }

    // A card's button wired to the card on its own object, as the scene does: each clone calls its own card.
    static void SettingsCard(GameObject card)
    {
        card.AddComponent<Image>();
        Button button = card.AddComponent<Button>();
        SettingsCardHandler handler = card.GetComponent<SettingsCardHandler>();
        SettingsStoreCard store = card.GetComponent<SettingsStoreCard>();
        // A card may carry either component; each one present adds its own listener, so an object
        // with both would run both.
        if (handler != null) button.onClick.AddListener(handler.ActivateCardBack);
        if (store != null) button.onClick.AddListener(store.GoToStore);
    }
}

