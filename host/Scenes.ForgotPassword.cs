// 06 Forgot Password: the reset-request panel and the new-password panel (a recovery link's), with their message box.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The two panels below are children of the ForgotPassword object and are given the same
    /// ModalWithOneButton, so messages from the reset request and from the new-password step appear
    /// in one box.
    /// </summary>
    static void ForgotPassword()
    {
        GameObject canvas = Root("Canvas");
        ForgotPassword forgot = Add<ForgotPassword>(canvas);
        ModalWithOneButton modal = Popup<ModalWithOneButton>(canvas, "Modal");
        Label(modal.OKButton.gameObject, "Text", "OK");

        ResetPassword reset = Add<ResetPassword>(forgot.gameObject, "resetPassword");
        reset.Modal = modal;
        Engine.Fill(reset);
        // Runs after Engine.Fill(reset) and reads ErrorLabel and ErrorContainer from the panel's
        // fields; the label moves into the container, so hiding the container on the next line
        // hides the label too.
        reset.ErrorLabel.transform.SetParent(reset.ErrorContainer.transform, false);
        reset.ErrorContainer.SetActive(false);
        reset.loadingIndicator.SetActive(false);
        Pressing(reset.resetPasswordButton.gameObject, "Reset Password", reset.ResetPasswordOnClick);
        forgot.resetPassword = reset.gameObject;

        NewPassword change = Add<NewPassword>(forgot.gameObject, "changePassword");
        change.Modal = modal;
        // The change-password panel repeats the reset panel's steps under its own field names:
        // LoadingIndicator and ChangePasswordButton.
        Engine.Fill(change);
        change.ErrorLabel.transform.SetParent(change.ErrorContainer.transform, false);
        change.ErrorContainer.SetActive(false);
        change.LoadingIndicator.SetActive(false);
        Pressing(change.ChangePasswordButton.gameObject, "Change Password", change.OnChangePasswordClick);
        forgot.changePassword = change.gameObject;
    }
}
