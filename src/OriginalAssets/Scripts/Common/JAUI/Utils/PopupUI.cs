/*
 * Base for panels made of a content rect and an optional dimming blocker. Awake caches the root
 * canvas size, which every slide uses as the off-screen distance, so a subclass overriding Awake
 * must call base.Awake. The From methods activate both, fade the blocker in and move the content
 * from an edge to its local origin. The To methods move it from the origin out past an edge while
 * the blocker fades out and deactivates itself. Show and HidePopup toggle the same objects with no
 * animation, and the context menu entries let each transition be run from the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class PopupUI : MonoBehaviour {

	public RectTransform blocker;
	public RectTransform content;
	float canvasWidth;
	float canvasHeight;

	/// <summary>
	/// animationSpeed scales elapsed time into the lerp factor used by Slide, so a larger value
	/// finishes sooner; fadeDuration is the blocker fade length in seconds.
	/// </summary>
	public float animationSpeed = 0.2f;
	public float fadeDuration = 1.3f;

	public virtual void Awake(){
		// Reads the RectTransform on the hierarchy root, normally the canvas; e.g. a 1080 by 1920
		// canvas makes SlideFromBottom start the content at (0, -1920).
		RectTransform root = gameObject.transform.root.GetComponent<RectTransform>();
		canvasWidth = root.rect.width;
		canvasHeight = root.rect.height;
	}

	[ContextMenu("Show")]
    public void Show()
    {
        if (blocker != null)
            blocker.gameObject.SetActive(true);

        content.gameObject.SetActive(true);
    }

    [ContextMenu("Hide")]
    public void HidePopup()
    {
        if (blocker != null)
            blocker.gameObject.SetActive(false);

        content.gameObject.SetActive(false);
    }

    [ContextMenu("Slide From Right")]
    public void SlideFromRight()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);  
            blocker.FadeIn(fadeDuration);
        }

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(canvasWidth, 0), new Vector2(0, 0), animationSpeed);
    }

    [ContextMenu("Slide From Left")]
    public void SlideFromLeft()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
            blocker.FadeIn(fadeDuration);
        }            

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(-canvasWidth, 0), new Vector2(0, 0), animationSpeed);
    }

    [ContextMenu("Slide From Top")]
    public void SlideFromTop()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
            blocker.FadeIn(fadeDuration);
        }
            

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(0, canvasHeight), new Vector2(0, 0), animationSpeed);
    }

    [ContextMenu("Slide From Bottom")]
    public void SlideFromBottom()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
            blocker.FadeIn(fadeDuration);
        }
            

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(0, -canvasHeight), new Vector2(0, 0), animationSpeed);
    }

    [ContextMenu("Slide To Right")]
    public void SlideToRight()
    {
        if (blocker != null)
        {
            // The blocker is activated first so its fade-out tween can play; FadeOut switches it
            // off when the tween completes.
            blocker.gameObject.SetActive(true);
            blocker.FadeOut(fadeDuration);
        }
            

        // The content stays active after a To slide and simply rests off screen past the canvas
        // edge.
        content.gameObject.SetActive(true);

        content.Slide(new Vector2(0, 0), new Vector2(canvasWidth, 0), animationSpeed);
    }

    [ContextMenu("Slide To Left")]
    public void SlideToLeft()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
            blocker.FadeOut(fadeDuration);
        }            

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(0, 0), new Vector2(-canvasWidth, 0), animationSpeed);
    }

    [ContextMenu("Slide To Top")]
    public void SlideToTop()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
            blocker.FadeOut(fadeDuration);
        }
            

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(0, 0), new Vector2(0, canvasHeight), animationSpeed);
    }

    [ContextMenu("Slide To Bottom")]
    public void SlideToBottom()
    {
        if (blocker != null)
        {
            blocker.gameObject.SetActive(true);
            blocker.FadeOut(fadeDuration);
        }
            

        content.gameObject.SetActive(true);

        content.Slide(new Vector2(0, 0), new Vector2(0, -canvasHeight), animationSpeed);
    }
}
