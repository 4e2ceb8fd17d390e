/*
 * A Unity component that shows a Card in the scene and animates it as its status changes.
 * Assigning cardStatus raises the one event that matches the new status. Start subscribes this
 * component's own handlers to those events, and they move, scale, tint, play a sound or deactivate
 * the object through DOTween tweens. Clicks reach the owning Player only while allowOnClick is
 * set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

[ExecuteInEditMode]
public class GameCard : MonoBehaviour
{
    public SpriteRenderer sprite;

    public Card card;
    [HideInInspector]
    public bool canPlay;
    [HideInInspector]
    public bool allowOnClick;
    [HideInInspector]
    public Player player;
    private CardStatus _cardStatus;

    public delegate void OnCardStatusChange();
    public event OnCardStatusChange OnInHand;
    public event OnCardStatusChange OnPrepared;
    public event OnCardStatusChange OnPreparedForClick;
    public event OnCardStatusChange OnPlayed;
    public event OnCardStatusChange OnDisabled;
    public event OnCardStatusChange OnPreplay;

    public CardStatus cardStatus
    {
	    get
	    {
		    return _cardStatus;
	    }
	    set
	    {
		    // Assigning the current status again is ignored, so the handlers run once per real
		    // change, not once per assignment.
		    if (_cardStatus != value)
		    {
			    _cardStatus = value;
			    //invoking the events
			    if (_cardStatus == CardStatus.InHand)
			    {
				    if (OnInHand != null)
				    {
					    OnInHand();
				    }
			    }
			    else if (_cardStatus == CardStatus.Prepared)
			    {
				    if (OnPrepared != null)
				    {
					    OnPrepared();
				    }
			    }
			    else if (_cardStatus == CardStatus.PreparedForClick)
			    {
				    if (OnPreparedForClick != null)
				    {
					    OnPreparedForClick();
				    }
			    }
			    else if (_cardStatus == CardStatus.Played)
			    {
				    if (OnPlayed != null)
				    {
					    OnPlayed();
				    }
			    }
			    else if (_cardStatus == CardStatus.Disabled)
			    {
				    if (OnDisabled != null)
				    {
					    OnDisabled();
				    }
			    }
			    else if (_cardStatus == CardStatus.Preplay)
			    {
				    if (OnPreplay != null)
				    {
					    OnPreplay();
				    }
			    }
		    }
		    
	    }
    }
    
    private Vector3 cameraVector3;

    void Start()
    {
        // The camera position is captured once and reused as the point where the flip sound plays.
        cameraVector3 = Camera.main.transform.position;
        gameObject.tag = "Card";
        
        //set up all the events
        OnInHand += CardInHand;
        OnPrepared += CardPrepared;
        OnPreparedForClick += CardPreparedForClick;
        OnPlayed += CardPlayed;
        OnDisabled += CardDisabled;
        OnPreplay += CardPreplay;

	}

    //live in player's closed hand
    void CardInHand()
    {
        // Returns the card to hand height and normal scale with a white tint, and blocks clicks.
        // The third argument snaps the move to whole units.
        transform.DOLocalMoveY(1860f, 0.1f, true);
        transform.DOScale(new Vector3(100f, 100f, 1f), 0.1f);

        sprite.DOColor(Color.white, 0.1f);
	    allowOnClick = false;
	}
    
    //ready to play, accepeted by hokom rules
    void CardPrepared()
    {
        // Lifts and enlarges the card to mark it as playable and plays the flip sound.
        // CardPreparedForClick does the same without the sound and leaves allowOnClick as it is.
        transform.DOLocalMoveY(1960f, 0.1f, true);
        transform.DOScale(new Vector3(120f, 120f, 1f), 0.1f);
        AudioSource.PlayClipAtPoint(SoundManager.Instance.cardFlip, cameraVector3);
    }

    //ready to play, accepeted by hokom rules, in a click mode
    void CardPreparedForClick()
    {
        transform.DOLocalMoveY(1960f, 0.1f, true);
        transform.DOScale(new Vector3(120f, 120f, 1f), 0.1f);
    }

	IEnumerator WaitThenAssignOnClick()
	{
        yield return new WaitForEndOfFrame();
    }

    void CardPlayed()
    {
    }

    //deactivates the card and disappears it
    void CardDisabled()
    {
	    // Once deactivated, the object no longer receives OnMouseDown.
	    gameObject.SetActive(false);
    }



	private void ClickPlay()
	{
		Debug.Log("Played with a click");
	}
	
	
	//Card is in hand and player have prepared it
    void CardPreplay()
    {
	    // A pale yellow tint marks the preplayed card. CardInHand restores white.
	    sprite.DOColor(new Color(1f, 1f, 0.8f, 1f), 0.1f);
    }

    void OnMouseDown()
    {
        // Unity calls this only for an object with a collider. player must be assigned whenever
        // allowOnClick is true, because the click is forwarded to it.
        if (allowOnClick)
        {
		    player.cardClicked(this);
        }
    }
}
