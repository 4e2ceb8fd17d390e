// 03 Register: the sign-up form.
using UnityEngine;

public static partial class Scenes
{
    static void RegisterScreen()
    {
        GameObject canvas = Root("Canvas");
        Register register = Add<Register>(canvas);
        Engine.Fill(register);
        // The error label goes inside its container before the container is hidden, so the form
        // opens with no error showing.
        register.ErrorLabel.transform.SetParent(register.ErrorContainer.transform, false);
        register.ErrorContainer.SetActive(false);
        Label(register.RegisterButton.gameObject, "Text", "Register");
    }
}
