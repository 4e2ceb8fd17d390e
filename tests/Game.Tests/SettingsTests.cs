/*
 * Drives the settings screen end to end through the Run harness and checks the results in three
 * places: text via Shows and Hides, requests in run.Server.Received, and stored PlayerPrefs
 * values. AtSettings logs in and moves from the menu to the settings scene. ChangePassword only
 * fills and submits the password popup, so a test must open that popup first. Several tests then
 * go back to the menu and start a game, to show that a choice made here is the one the table uses.
 * The avatar tests start at the menu and check the upload request and which sprite instance each
 * screen shows.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Both prefixes end in a slash, so a child name appended to them forms a full scene path.
    /// </summary>
    const string Designs = "Canvas/KSettings/designPicker/Designs/";
    const string Popup = "Canvas/ChangePasswordPopup/Content/";

    /// <summary>
    /// The scene is asserted before returning, so every caller starts on the settings scene. The
    /// caller owns the returned Run and disposes it with using.
    /// </summary>
    static Run AtSettings(string login = "ahmad", string password = "secret1")
    {
        Run run = Run.AtMenu(login, password);
        run.Game.Call("Menu.OnButtonSettingsClick");
        run.Scene("11 Settings");
        return run;
    }

    /// <summary>
    /// Fills the three fields in this order and then presses OK, without asserting anything.
    /// Callers check the error label or the request log themselves.
    /// </summary>
    static void ChangePassword(Run run, string current, string password, string confirmation)
    {
        run.Game.Type(Popup + "CurrentPasswordInput", current);
        run.Game.Type(Popup + "NewPasswordInput", password);
        run.Game.Type(Popup + "NewPasswordConfirmationInput", confirmation);
        run.Game.Click(Popup + "OK");
    }

    [Fact]
    public void SettingsShowTheAccountAndBackGoesToTheMenu()
    {
        // Every test in this file begins with this guard and returns at once when Fresh.Run yields
        // true.
        if (Fresh.Run(this)) return;
        using Run run = AtSettings("sara", "secret2");
        run.Shows("Canvas/KSettings/UserName: \"Sara\"");
        run.Shows("Canvas/KSettings/UserEmail: \"sara@example.com\"");
        run.Shows("Canvas/KSettings/SubscriptionWeeklyDays: \"20\"");
        run.Shows("Canvas/KSettings/SubscriptionFreeDays: \"0\"");
        // The avatar is requested from the test web server before the sprite check, so a non-null
        // sprite means the downloaded image was applied.
        Assert.Contains(run.Server.Received, r => r.StartsWith("web GET /avatars/1/0/0/2/1002.jpg"));
        Assert.NotNull(Run.Find<KSettings>().Avatar.sprite);
        run.Game.Click("Canvas/KSettings/Back");
        run.Scene("04 Menu");
    }

    [Fact]
    public void CancelSubscriptionOpensItsScreenAndBackReturns()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings("sara", "secret2");
        run.Game.Click("Canvas/KSettings/CancelSubscription");
        run.Scene("14 Cancel Subscription");
        run.Game.Click("Canvas/Back");
        run.Scene("11 Settings");
    }

    [Fact]
    public void PickingAnOwnedCardBackActivatesItAndTheTableUsesIt()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings();
        run.Shows(Designs + "Original Design");
        run.Shows(Designs + "Store Card");
        run.Game.Click(Designs + "Design 1");
        // Contains compares whole strings, so key order, the password and the item id sent as the
        // string "1" must all match exactly.
        Assert.Contains("web make_item_default {\"email\":\"ahmad@example.com\",\"password\":\"secret1\",\"user_item_id\":\"1\"}", run.Server.Received);
        Assert.Contains("sfs xt rc {} room 1", run.Server.Received);
        // Single throws unless the server-side account owns exactly one item, and that item must
        // now be flagged as default.
        Assert.True(run.Server.Accounts.First(a => a.Login == "ahmad").Owned.Single().IsDefault);
        Assert.True(Engine.FindPath(Designs + "Design 1/chosenIndicator").activeSelf);
        Assert.Equal("cardback101", Config.GetCardBackDesign());
        run.Game.Click("Canvas/KSettings/Back");
        run.Game.Call("Menu.OnButtonPlayClick");
        run.Scene("05 Game");
        // The game scene's floor card uses the same sprite name that Config returned, so the
        // setting carries into play.
        Assert.Equal("cardback101", Run.Find<KGame>().floorCard.sprite.name);
    }

    [Fact]
    public void TheStoreCardOpensTheStoreAndTheOriginalDesignResetsTheCardBack()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings("sara", "secret2");
        run.Game.Click(Designs + "Store Card");
        run.Scene("13 Store");
        // Two Back clicks are needed before the settings scene is shown again.
        run.Game.Click("Canvas/Back");
        run.Game.Click("Canvas/Back");
        run.Scene("11 Settings");
        Assert.True(Engine.FindPath(Designs + "Design 1/chosenIndicator").activeSelf);
        run.Game.Click(Designs + "Original Design");
        Assert.Contains("web reset_default_card {\"email\":\"sara@example.com\",\"password\":\"secret2\"}", run.Server.Received);
        Assert.Contains("sfs xt rc {} room 1", run.Server.Received);
        Assert.True(Engine.FindPath(Designs + "Original Design/chosenIndicator").activeSelf);
        Assert.False(Engine.FindPath(Designs + "Design 1/chosenIndicator").activeSelf);
        // Resetting leaves the base name "cardback", with no item number appended.
        Assert.Equal("cardback", Config.GetCardBackDesign());
    }

    [Fact]
    public void PickingAVoiceSavesItAndTheGameSpeaksWithIt()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings();
        run.Shows("Canvas/Voices/turki: chosenSprite");
        run.Game.Click("Canvas/Voices/maan");
        run.Shows("Canvas/Voices/maan: chosenSprite");
        run.Shows("Canvas/Voices/turki: notChosenSprite");
        // The choice is stored under the "sound" key, and the game's pass clip is loaded from a
        // path that contains the chosen voice.
        Assert.Equal("maan", PlayerPrefs.GetString("sound"));
        run.Game.Click("Canvas/KSettings/Back");
        run.Game.Call("Menu.OnButtonPlayClick");
        run.Scene("05 Game");
        Assert.Equal("ar/maan/pass", SoundManager.Instance.pass.name);
    }

    [Fact]
    public void GooglePlayGamesStaysSignedOutAndKeepsTheLocalScore()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings();
        // The score is written before the click, so the test shows that the click leaves it
        // unchanged and never writes a "GameServicesID" key.
        PlayerPrefs.SetInt("GameServicesPoints", 300);
        run.Game.Click("Canvas/GameServices/playGamesButton");
        run.Shows("Canvas/GameServices/playGamesButton: sliderOff");
        Assert.Equal(300, PlayerPrefs.GetInt("GameServicesPoints"));
        Assert.False(PlayerPrefs.HasKey("GameServicesID"));
    }

    [Fact]
    public void ChangePasswordRefusesAWrongOneThenSavesTheNewOne()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings();
        run.Game.Click("Canvas/KSettings/ChangePassword");
        ChangePassword(run, "wrong", "newpass1", "newpass1");
        // A wrong current password still reaches the server. The refusal and the error label come
        // from the server's answer, not from a client-side check.
        Assert.Contains("web jchange_password {\"email\":\"ahmad@example.com\",\"current_password\":\"wrong\",\"password\":\"newpass1\"}", run.Server.Received);
        run.Shows(Popup + "ErrorContainer/ErrorLabel: \"Wrong current password.\"");
        ChangePassword(run, "secret1", "newpass1", "newpass1");
        run.Hides("ChangePasswordPopup");
        // The stored password changes only after the second, accepted attempt.
        Assert.Equal("newpass1", PlayerPrefs.GetString("Password"));
        run.Game.Click("Canvas/KSettings/Logout");
        // Logging back in with the new password, and the inventory request carrying it, show that
        // the server kept the change.
        run.LogIn("ahmad", "newpass1");
        run.Scene("04 Menu");
        Assert.Contains("web get_inventory {\"email\":\"ahmad@example.com\",\"password\":\"newpass1\"}", run.Server.Received);
    }

    [Fact]
    public void ChangePasswordChecksTheFormBeforeSending()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings();
        run.Game.Click("Canvas/KSettings/ChangePassword");
        // Each call breaks one rule in turn: empty current password, empty new password, then a
        // mismatched confirmation. None of them may send jchange_password.
        ChangePassword(run, "", "newpass1", "newpass1");
        run.Shows("ErrorLabel: \"Enter your current password.\"");
        ChangePassword(run, "secret1", "", "");
        run.Shows("ErrorLabel: \"Enter new password.\"");
        ChangePassword(run, "secret1", "newpass1", "newpass2");
        run.Shows("ErrorLabel: \"Password confirmation is not correct.\"");
        Assert.DoesNotContain(run.Server.Received, r => r.StartsWith("web jchange_password"));
        run.Game.Click(Popup + "Close");
        run.Hides("ChangePasswordPopup");
    }

    [Fact]
    public void LogOutClearsTheAccountAndEndsAtAnEmptyLogin()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSettings();
        // Choosing a card back first means there is a card back setting for logout to clear.
        run.Game.Click(Designs + "Design 1");
        run.Game.Click("Canvas/KSettings/Logout");
        run.Scene("02 Login");
        run.Shows("input  Canvas/Login/loginInput: \"\"");
        run.Shows("input  Canvas/Login/passwordInput: \"\"");
        foreach (string key in new[] { "Login", "Password", "CardBackDesign" })
            Assert.False(PlayerPrefs.HasKey(key), key);
        // Logout also resets the user id to 0 and marks the store as not loaded.
        Assert.Equal(0, UserInfo.DBId);
        Assert.False(Store.IsLoaded);
    }

    [Fact]
    public void ResettingTheAvatarUploadsThePlaceholderAndTheMenuShowsTheNewOne()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        const string Buttons = "Canvas/AvatarManager/collectionObject/";
        // The reset button is hidden at first. It is pressed only after the camera and gallery
        // buttons have been used, and it hides again once pressed.
        run.Hides(Buttons + "resetButton");
        run.Game.Click("Canvas/Menu/Avatar");
        run.Shows(Buttons + "cameraButton");
        run.Shows(Buttons + "galleryButton");
        run.Game.Click(Buttons + "cameraButton");
        run.Game.Click(Buttons + "galleryButton");
        run.Hides("Loading...");
        run.Game.Click(Buttons + "resetButton");
        run.Hides(Buttons + "resetButton");
        run.Shows("Remove your picture?");
        run.Game.Click("Canvas/RemoveAvatarConfirmationPopup/content/YesButton");
        Assert.Contains(run.Server.Received, r => r.StartsWith("web jsave_avatar {\"email\":\"ahmad@example.com\",\"password\":\"secret1\",\"avatar\":\"<"));
        string path = PlayerPrefs.GetString("AvatarURL");
        // The stored URL points at the local test server on any port and carries a numeric t query
        // value after the file name.
        Assert.Matches(@"^http://127\.0\.0\.1:\d+/avatars/1/0/0/1/1001\.jpg\?t=\d+$", path);
        Assert.True(UserInfo.HasAvatar);
        Assert.Contains("web GET /avatars/1/0/0/1/1001.jpg", run.Server.Received);
        Assert.NotNull(Run.Find<Menu>().Avatar.sprite);
    }

    [Fact]
    public void AFailedWebcamAvatarUploadGivesTheSaveButtonBack()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        // Changing the password on the server makes the upload's credentials stale, but the
        // jsave_avatar request is still sent.
        run.Server.FindAccount("ahmad").Password = "changed";
        run.Game.Call("AvatarCropperUI.WebcamShot");
        Assert.Contains(run.Server.Received, r => r.StartsWith("web jsave_avatar"));
        AvatarCropperUI cropper = Run.Find<AvatarCropperUI>();
        // After the failure, the loading indicator must be hidden and the save button enabled
        // again, so the user can retry.
        Assert.False(cropper.loadingIndicator.activeSelf);
        Assert.True(cropper.saveButton.enabled);
    }

    [Fact]
    public void AfterANewAvatarSettingsShowTheNewOneNotTheOneCachedBefore()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu("sara", "secret2");
        // The old sprite reference is kept so the test can prove the upload replaced the instance,
        // and that settings shows the new instance rather than an earlier one.
        Sprite old = Run.Find<Menu>().Avatar.sprite;
        run.Game.Click("Canvas/Menu/Avatar");
        run.Game.Click("Canvas/AvatarManager/collectionObject/resetButton");
        run.Game.Click("Canvas/RemoveAvatarConfirmationPopup/content/YesButton");
        Sprite uploaded = Run.Find<Menu>().Avatar.sprite;
        Assert.NotSame(old, uploaded);
        run.Game.Call("Menu.OnButtonSettingsClick");
        Assert.Same(uploaded, Run.Find<KSettings>().Avatar.sprite);
    }
}
