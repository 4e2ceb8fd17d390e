// Stand-in for DOTween Pro's DOTweenAnimation component, as the ping alert it drives: while played, the Image on its GameObject fades to transparent and back in a loop; DOPause holds it where it is.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        const float duration = 0.5f;

        bool playing;
        float elapsed;
        float fromAlpha;

        public void DOPlay()
        {
            if (playing)
                return;
            Image image = GetComponent<Image>();
            if (image != null && elapsed == 0)
                fromAlpha = image.color.a;
            playing = true;
        }

        public void DOPause()
        {
            playing = false;
        }

        void Update()
        {
            Image image = GetComponent<Image>();
            if (!playing || image == null)
                return;
            elapsed += Time.deltaTime;
            float phase = elapsed / duration % 2;
            Color color = image.color;
            color.a = fromAlpha * System.Math.Abs(1 - phase);
            image.color = color;
        }
    }
}
