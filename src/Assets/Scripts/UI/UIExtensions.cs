using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Extensions on UI components.
public static class UIExtensions
{
    // Shows a store item's picture (through ImageCacher) once it is loaded.
    public static void LoadItemImage(this Image image, int itemId, ImageCacher.ImageType imageType)
    {
        Singleton<ImageCacher>.Instance.LoadItemImage(itemId, imageType, delegate (Sprite sprite)
        {
            if (image != null && sprite != null)
            {
                image.sprite = sprite;
            }
        });
    }

    public static void SetTextAlpha(this TextMeshProUGUI text, float alpha)
    {
        Color color = text.color;
        color.a = Mathf.Clamp01(alpha);
        text.color = color;
    }
}
