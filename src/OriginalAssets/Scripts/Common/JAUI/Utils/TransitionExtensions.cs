/*
 * Extension helpers for UI transitions. Slide, Resize and Flash run coroutines hosted on
 * CoroutineDummy.Instance, so the animated object needs no running script of its own; fades use
 * DOTween tweens on the Image or text alpha. The RectSlide methods mirror PopupUI's slides but
 * measure the root canvas on each call and activate the target first.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public static class TransitionExtension
{
    public static void Slide(this RectTransform target, Vector2 start, Vector2 end, float speed)
    {
        CoroutineDummy.Instance.StartCoroutine(SlideCoroutine(target, start, end, speed));
    }

    /// <summary>
    /// Each frame moves a growing fraction of the remaining gap. With speed 0.2, half a second in
    /// the factor is 0.1, so the rect covers 10 percent of what is left. This gives an ease-out
    /// that stops once within 0.05 units, without snapping onto end.
    /// </summary>
    public static IEnumerator SlideCoroutine(RectTransform target, Vector2 start, Vector2 end, float speed)
    {
        var timeToStart = Time.time;

        // Jumps to start before the loop; overlapping slides on the same rect each keep writing
        // localPosition every frame.
        target.localPosition = start;

        while (Vector3.Distance(end, target.localPosition) > 0.05f)
        {
            target.localPosition = Vector3.Lerp(target.localPosition, end, (Time.time - timeToStart) * speed);

            yield return null;
        }
    }

    public static void Resize(this RectTransform target, Vector2 startSize, Vector2 endSize, float speed, Action onComplete = null)
    {
        CoroutineDummy.Instance.StartCoroutine(ResizeCorutine(target, startSize, endSize, speed, onComplete));
    }

    /// <summary>
    /// Uses the same lerp scheme on sizeDelta, but stops within 1 unit, then snaps to endSize and
    /// only then calls onComplete.
    /// </summary>
    public static IEnumerator ResizeCorutine(RectTransform target, Vector2 startSize, Vector2 endSize, float speed, Action onComplete)
    {
        var timeToStart = Time.time;
        target.sizeDelta = startSize;

        while (Vector2.Distance(endSize, target.sizeDelta) > 1)
        {
            target.sizeDelta = Vector2.Lerp(target.sizeDelta, endSize, (Time.time - timeToStart) * speed);

            yield return null;
        }

        target.sizeDelta = endSize;
        if (onComplete != null)
            onComplete();
    }
    
    /// <summary>
    /// Toggles alpha between 1 and 0 every duration seconds with no exit. Flash doesn't return the
    /// coroutine, so the loop runs until its host stops it or is disabled.
    /// </summary>
    public static IEnumerator FlashCoroutine(Image target, float duration)
    {
        bool state = true;

        while (true)
        {
            target.color = new Color(target.color.r, target.color.g, target.color.b, state? 1 : 0);

            state = !state;

            yield return new WaitForSeconds(duration);
        }
    }

    public static void FadeIn(this RectTransform target, float duration) {

    	Image alphaImage = target.GetComponent<Image> ();

    	if (alphaImage == null) {
    		Debug.LogError ("The object doesn't support fading, no alpha to control");
    		return;
    	}

    	// Alpha is reset to 0 before tweening up to 0.84, so each call fades in from fully clear;
    	// the object's active state is not changed here.
    	alphaImage.color = new Color (alphaImage.color.r, alphaImage.color.g, alphaImage.color.b, 0f);

    	alphaImage.DOFade (0.84f, duration).SetEase(Ease.OutQuart).SetDelay(.01f);
    }

    public static void FadeOut(this RectTransform target, float duration = 1.3f) {

    	
    	Image alphaImage = target.GetComponent<Image> ();

    	if (alphaImage == null) {
    		Debug.LogError ("The object doesn't support fading, no alpha to control");
    		return;
    	}
    		
    	// Fades to 0 and deactivates the object on completion; the default 1.3 s matches PopupUI's
    	// default fadeDuration.
    	alphaImage.DOFade (0, duration).SetEase (Ease.OutQuart).SetDelay (.01f).OnComplete(delegate {
    		target.gameObject.SetActive(false);
    	});
    }

    public static void FadeFlash(this TextMeshProUGUI target, float duration, float alpha, bool repeate) {

    	// One cycle fades to alpha, then back to 1, each leg taking duration plus a 0.01 s delay;
    	// with repeate set, the next cycle starts from the inner completion and never ends.
    	target.DOFade (alpha, duration).SetEase (Ease.OutQuart).SetDelay (.01f).OnComplete( delegate {
    		target.DOFade (1, duration).SetEase (Ease.OutQuart).SetDelay(.01f).OnComplete(delegate {
    			if(repeate){
    				FadeFlash(target, duration, alpha, repeate);
    			}
    		});
    	});
    }

    public static void Flash(this Image target, float duration)
    {
        CoroutineDummy.Instance.StartCoroutine(FlashCoroutine(target, duration));
    }

    /// <summary>
    /// Measures the root canvas width on each call; e.g. a width of 1080 makes the rect start at
    /// (1080, 0) and end at its local origin.
    /// </summary>
    public static void RectSlideFromRight(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasWidth = root.rect.width;

        target.Slide(new Vector2(canvasWidth, 0), new Vector2(0, 0), speed);
    }

    public static void RectSlideFromLeft(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasWidth = root.rect.width;

        target.Slide(new Vector2(-canvasWidth, 0), new Vector2(0, 0), speed);
    }

    public static void RectSlideToRight(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasWidth = root.rect.width;

        target.Slide(new Vector2(0, 0), new Vector2(canvasWidth, 0), speed);
    }

    public static void RectSlideToLeft(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasWidth = root.rect.width;

        target.Slide(new Vector2(0, 0), new Vector2(-canvasWidth, 0), speed);
    }

    /// <summary>
    /// The vertical variants use the canvas height instead; e.g. a height of 1920 starts
    /// RectSlideFromTop at (0, 1920).
    /// </summary>
    public static void RectSlideFromTop(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasHeight = root.rect.height;

        target.Slide(new Vector2(0, canvasHeight), new Vector2(0, 0), speed);
    }

    public static void RectSlideFromBottom(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasHeight = root.rect.height;

        target.Slide(new Vector2(0, -canvasHeight), new Vector2(0, 0), speed);
    }

    public static void RectSlideToTop(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasHeight = root.rect.height;

        target.Slide(new Vector2(0, 0), new Vector2(0, canvasHeight), speed);
    }

    /// <summary>
    /// Activates the target and leaves it active at (0, -height) when done; nothing hides it
    /// afterwards.
    /// </summary>
    public static void RectSlideToBottom(this RectTransform target, float speed = 0.2f)
    {
        RectTransform root = target.gameObject.transform.root.GetComponent<RectTransform>();

        target.gameObject.SetActive(true);

        float canvasHeight = root.rect.height;

        target.Slide(new Vector2(0, 0), new Vector2(0, -canvasHeight), speed);
    }
}
