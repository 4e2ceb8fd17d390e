// 04 Menu's avatar: tapping it shows camera, gallery and reset; reset asks to confirm, then uploads the placeholder picture.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void MenuAvatar(GameObject canvas)
    {
        Menu menu = canvas.GetComponentInChildren<Menu>();
        AvatarManagerUI avatar = Add<AvatarManagerUI>(canvas, "AvatarManager");
        avatar.currentAvatar = menu.Avatar.gameObject.AddComponent<Button>();
        avatar.photoPlaceHolder = Child(avatar.gameObject, "photoPlaceHolder", typeof(Image));
        avatar.photoPlaceHolder.GetComponent<Image>().sprite = Sprite.Placeholder("DefaultAvatar");

        RemoveAvatarConfirmationPopup confirm = MenuPopup<RemoveAvatarConfirmationPopup>(canvas, "RemoveAvatarConfirmationPopup", p => p.avatarManager = avatar);
        Label(confirm.content.gameObject, "Text", "Remove your picture?");
        MenuButton(confirm.content.gameObject, "YesButton", "Yes", confirm.OnYesClicked);
        MenuButton(confirm.content.gameObject, "NoButton", "No", confirm.OnNoClicked);
        avatar.removeAvatarConfirmationPopup = confirm;

        // The cropper opens only when the camera or the album returns a picture (the stand-ins report cancelled); its
        // loading blocker is a screen of its own.
        AvatarCropperUI cropper = MenuPopup<AvatarCropperUI>(canvas, "AvatarCropper", p => { });
        cropper.saveButton.gameObject.AddComponent<TransparentButtonUI>();
        cropper.loadingIndicator.SetActive(false);
        cropper.loadingBlocker.transform.SetParent(canvas.transform, false);
        cropper.loadingBlocker.content.gameObject.SetActive(false);
        cropper.loadingBlocker.blocker.gameObject.SetActive(false);
        Label(cropper.loadingBlocker.content.gameObject, "Text", "Loading...");
        avatar.avatarCropperUI = cropper;

        Engine.Fill(avatar);
        foreach (Button button in new[] { avatar.cameraButton, avatar.galleryButton, avatar.resetButton })
            button.transform.SetParent(avatar.collectionObject.transform, false);
        Pressing(avatar.cameraButton.gameObject, "Camera", avatar.OpenCamera);
        Pressing(avatar.galleryButton.gameObject, "Gallery", avatar.OpenGallery);
        Pressing(avatar.resetButton.gameObject, "Reset", avatar.ResetAvatarPrompt);
        avatar.avatarCloser.onClick.AddListener(avatar.HideButtons);
    }
}
