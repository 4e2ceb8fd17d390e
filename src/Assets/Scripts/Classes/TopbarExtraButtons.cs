/*
 * Slides the extra top-bar buttons between two local Y positions over half a second. It eases out
 * when showing and eases in when hiding. isVisible flips at once, not when the tween ends.
 */
using UnityEngine;
using DG.Tweening;

public class TopbarExtraButtons : MonoBehaviour
{

    bool isVisible;

    public void Toggle()
    {
        if (!isVisible)
        {
            transform.DOLocalMoveY(567f, 0.5f, true).SetEase(Ease.OutQuad);
            isVisible = true;
        }
        else
        {
            transform.DOLocalMoveY(828f, 0.5f, true).SetEase(Ease.InQuad);
            isVisible = false;
        }
    }
}
