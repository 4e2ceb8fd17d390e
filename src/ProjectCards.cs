/*
 * Pops up a strip of card images and hides it again after five seconds, growing its background
 * along the chosen orientation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ProjectCards : MonoBehaviour {

    public Image backgroundSprite;
    public Image[] cardSprites;
    public ProjectOrientation orientation;

    public void ShowCards(List<Card> cards) {
        if (cards == null || cards.Count == 0) {
            if (gameObject.activeSelf) {
                StartCoroutine(HideCards(0f, 0));
            }

            return;
        }

        // Runs only while the strip is inactive, so cards passed while it is still showing are
        // ignored. The background grows from zero to 4 + 40 per card wide, or 4 + 52 per card
        // tall; three cards give 124 or 160.
        if (cards == null || cards.Count == 0 || !gameObject.activeSelf) {
            backgroundSprite.DOFade(1f, 0.2f);

            
            if (orientation == ProjectOrientation.Horizontal) {
                backgroundSprite.rectTransform.sizeDelta = new Vector2(0, backgroundSprite.rectTransform.sizeDelta.y);
                backgroundSprite.rectTransform.Resize(Vector2.zero, new Vector2((4 + 40 * cards.Count), 56), 0.2f, null);
            }
            else if (orientation == ProjectOrientation.Vertical) {
                backgroundSprite.rectTransform.sizeDelta = new Vector2(backgroundSprite.rectTransform.sizeDelta.x, 0);
                backgroundSprite.rectTransform.Resize(Vector2.zero, new Vector2(44f, (4 + 52 * cards.Count)), 0.2f, null);
            }
            
            for (int i = 0; i < cardSprites.Length; i++) {
                if (i >= cards.Count) {
                    cardSprites[i].gameObject.SetActive(false);
                    continue;
                }

                cardSprites[i].sprite = cards[i].GetProjectCardSprite();
                cardSprites[i].gameObject.SetActive(true);
            }

            // Activated before StartCoroutine, since Unity does not start coroutines on an
            // inactive object.
            gameObject.SetActive(true);
        
            StartCoroutine(HideCards(5f, cards.Count));
        }
    }

    public IEnumerator HideCards(float waitTime, int cardsCount) {
        yield return new WaitForSeconds(waitTime);
        backgroundSprite.rectTransform.Resize(backgroundSprite.rectTransform.sizeDelta, Vector2.zero, 0.3f, null);
        // Fade time is 0.1 s per card, so a call with zero cards fades out at once.
        backgroundSprite.DOFade(0.0f, 0.1f * cardsCount).OnComplete(delegate {
            gameObject.SetActive(false);
        });
    }
}
