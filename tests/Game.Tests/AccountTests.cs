using System.Linq;
using UnityEngine;
using Xunit;

public class AccountTests
{
    const string Form = "Canvas/ForgotPassword/";

    /// <summary>
    /// Opens registration from the login screen, fills all five fields with a six-character
    /// password typed twice, and presses Register without waiting, so each caller decides whether
    /// to wait for the reply.
    /// </summary>
    static void FillRegister(Run run, string email)
    {
        run.Game.Call("Login.OnRegisterClick");
        run.Scene("03 Register");
        run.Game.Type("Canvas/Register/EmailInput", email);
        run.Game.Type("Canvas/Register/PasswordInput", "abcdef");
        run.Game.Type("Canvas/Register/PasswordConfirmationInput", "abcdef");
        run.Game.Type("Canvas/Register/LoginInput", "newbie");
        run.Game.Type("Canvas/Register/PhoneInput", "0500000000");
        run.Game.Click("Canvas/Register/RegisterButton");
    }

    [Fact]
    public void RegisterCreatesTheAccountAndLogsInWithIt()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtLogin();
        FillRegister(run, "new@example.com");
        // Lets frames run so the registration request and the login after it can finish before
        // anything is checked.
        run.Game.Wait(3);
        Assert.Contains("web jregister {\"__E_email\":\"new@example.com\",\"__P_password\":\"abcdef\",\"__X_password2\":\"abcdef\",\"__F_login\":\"newbie\",\"phone\":\"0500000000\"}", run.Server.Received);
        // A successful registration keeps the new credentials in PlayerPrefs, and the SmartFox
        // login that follows carries the new e-mail.
        Assert.Equal("new@example.com", PlayerPrefs.GetString("Login"));
        Assert.Equal("abcdef", PlayerPrefs.GetString("Password"));
        Assert.Contains("sfs login Baloot snew@example.com", run.Server.Received);
        run.Scene("04 Menu");
        run.Shows("newbie");
    }

    [Fact]
    public void RegisterWithATakenEmailShowsTheServerError()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtLogin();
        FillRegister(run, "ahmad@example.com");
        // The form stays on screen and shows the server's message instead of moving on to the
        // menu.
        run.Scene("03 Register");
        run.Shows("Canvas/Register/ErrorContainer/ErrorLabel: \"This e-mail is already registered.\"");
    }

    [Fact]
    public void ResetPasswordSendsTheMailOrShowsTheError()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtLogin();
        run.Game.Call("Login.OnforgotPasswordButtonClick");
        run.Scene("06 Forgot Password");
        // With no recovery code stored, only the reset half of the form is visible.
        run.Hides(Form + "changePassword");
        run.Game.Type(Form + "resetPassword/EmailInput", "nobody@example.com");
        run.Game.Click(Form + "resetPassword/resetPasswordButton");
        // An unknown address gets the server's error; the second attempt with a registered address
        // must also clear that label.
        run.Shows("ErrorLabel: \"This e-mail is not registered.\"");
        run.Game.Type(Form + "resetPassword/EmailInput", "ahmad@example.com");
        run.Game.Click(Form + "resetPassword/resetPasswordButton");
        Assert.Contains("web forgot_password {\"email\":\"ahmad@example.com\"}", run.Server.Received);
        run.Hides("ErrorLabel");
        run.Shows("Title: \"Sent Successfully\"");
        run.Shows("Body: \"Please check your email for further instructions\"");
        run.Game.Click("Canvas/Modal/content/OKButton");
        run.Hides("Sent Successfully");
    }

    /// <summary>
    /// Stores the recovery e-mail and code before opening the form, so it opens on the new-password
    /// half; the default code is the one the server accepts, as the successful change below shows,
    /// while 111111 is refused.
    /// </summary>
    static Run AtNewPassword(string code = "246810")
    {
        Run run = Run.AtLogin();
        // As a recovery link would.
        PlayerPrefs.SetString("recover_email", "ahmad@example.com");
        PlayerPrefs.SetString("recover_code", code);
        run.Game.Call("Login.OnforgotPasswordButtonClick");
        run.Hides(Form + "resetPassword");
        return run;
    }

    static void NewPassword(Run run, string password, string confirmation)
    {
        run.Game.Type(Form + "changePassword/NewPasswordInput", password);
        run.Game.Type(Form + "changePassword/NewPasswordConfirmationInput", confirmation);
        run.Game.Click(Form + "changePassword/ChangePasswordButton");
    }

    [Fact]
    public void NewPasswordChangesThePasswordAndLogsInWithIt()
    {
        if (Fresh.Run(this)) return;
        using var run = AtNewPassword();
        // The form removes the stored code as soon as it reads it, yet the code still goes out in
        // the request below.
        Assert.False(PlayerPrefs.HasKey("recover_code"));
        NewPassword(run, "abcdefg", "abcdefg");
        run.Game.Wait(3);
        // The confirmation field carries the code that was stored before the form opened.
        Assert.Contains("web jchange_password {\"email\":\"ahmad@example.com\",\"confirmation\":\"246810\",\"password\":\"abcdefg\"}", run.Server.Received);
        Assert.Equal("abcdefg", run.Server.Accounts.First(a => a.Login == "ahmad").Password);
        run.Scene("04 Menu");
        run.Shows("Ahmad");
    }

    [Fact]
    public void NewPasswordWithAWrongCodeGoesBackToReset()
    {
        if (Fresh.Run(this)) return;
        using var run = AtNewPassword("111111");
        NewPassword(run, "abcdefg", "abcdefg");
        // A refused code sends the user back to ask for a new mail, with the server's reason in a
        // modal.
        run.Hides(Form + "changePassword");
        run.Shows(Form + "resetPassword/EmailInput");
        run.Shows("Title: \"Sorry\"");
        run.Shows("Body: \"The recovery code is not correct.\"");
    }

    [Fact]
    public void NewPasswordWithTheServerGoneShowsTheErrorAndLetsTheUserTryAgain()
    {
        if (Fresh.Run(this)) return;
        using var run = AtNewPassword();
        // Stopping the server makes the request fail; the error shows and the change button stays
        // available to try again.
        run.Server.Stop();
        NewPassword(run, "abcdefg", "abcdefg");
        run.Shows(Form + "changePassword/ErrorContainer/ErrorLabel");
        run.Shows("button " + Form + "changePassword/ChangePasswordButton");
    }

    [Fact]
    public void NewPasswordChecksTheFieldsBeforeSending()
    {
        if (Fresh.Run(this)) return;
        using var run = AtNewPassword();
        // The client checks these in order: empty, shorter than six characters (abc has three),
        // then a confirmation that differs; none of the three attempts reaches the server.
        NewPassword(run, "", "");
        run.Shows("ErrorLabel: \"Enter new password.\"");
        NewPassword(run, "abc", "abc");
        run.Shows("ErrorLabel: \"Please enter at least 6 characters.\"");
        NewPassword(run, "abcdefg", "abcdefh");
        run.Shows("ErrorLabel: \"Password confirmation is not correct.\"");
        Assert.DoesNotContain(run.Server.Received, r => r.StartsWith("web jchange_password"));
    }
}
