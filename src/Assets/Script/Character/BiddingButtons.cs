/*
 * Shows the bidding buttons of a card-game round and turns clicks into bid messages. updateState
 * is driven from outside with the local player's id, the list of bidders and a numeric state. It
 * picks a button set through getStateButtons, lays the buttons across biddingBar and slides the
 * panel up, while hideState and hideContainer undo this. Clicks, wired in Awake, reach
 * onButtonClick, which builds a Hashtable of flags, slides the panel down and hands the flags to
 * the GameModel given by setGameModel. The fields state and substate must stay in step with what
 * is on screen, since hiding looks up which buttons to deactivate from their current values.
 */
using UnityEngine;
using System.Collections;
using DG;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class BiddingButtons : MonoBehaviour
{
	/*
	 *
	 * STATES
	 * 
	 * state 1:
	 * 
	 * Sun   Hokom  Pass
	 * 
	 * state 2
	 * Sun	Hokom	Ashkal	Pass
	 *
	 * state 5
	 * 
	 * Triple	Pass
	 *
	 * 
	 */

	public static BiddingButtons Instance;
	/// <summary>
	/// Must be set with setGameModel before updateState or onButtonClick runs, since both call into
	/// it directly.
	/// </summary>
	GameModel game;

	public Button buttonPass;
	public Button buttonWala;
	public Button buttonSun;
	public Button buttonToSun;
	public Button buttonBeforeToSun;
	public Button buttonTriple;
	public Button buttonQahwa;
	public Button buttonHokom;
	public Button buttonHokomClose;
	public Button buttonHokom2;
	public Button buttonDouble;
	public Button buttonFour;
	public Button buttonAshkal;
	public Button buttonConfirmHokom;

	public Button buttonHokomOpen;
	public Button buttonHokomClubs;
	public Button buttonHokomDiamonds;
	public Button buttonHokomSpades;
	public Button buttonHokomHearts;

	/// <summary>
	/// Substate that overrides the state number in getStateButtons so only Open and Close are
	/// returned; 1001 lies above every state number in the switch.
	/// </summary>
	private const int SUBSTATE_HOKOM_OPEN_CLOSE = 1001;

	public RectTransform biddingBar;
	/// <summary>
	/// Current state number; 0 means nothing is shown, and updateState treats -1 the same way as 0.
	/// </summary>
	private int state;
	/// <summary>
	/// Normally 0; only onButtonClick sets it to SUBSTATE_HOKOM_OPEN_CLOSE, and it returns to 0
	/// when updateState moves to a new state or the container is hidden.
	/// </summary>
	private int substate;
	private int previousState;
	/// <summary>
	/// Whether the local player was in the bidder list at the last updateState; it is cleared by
	/// clear and after a click.
	/// </summary>
	private bool isBidder;

	void Awake()
	{
		// Whichever instance wakes last becomes the static Instance.
		Instance = this;
		// Each listener passes its own button, so onButtonClick can tell the bid apart by
		// comparing references.
		buttonConfirmHokom.onClick.AddListener(
			() => {
				onButtonClick(buttonConfirmHokom);
			});
		buttonHokomOpen.onClick.AddListener(
			() => {
				onButtonClick(buttonHokomOpen);
			});
		buttonAshkal.onClick.AddListener(
			() => {
				onButtonClick(buttonAshkal);
			});
		buttonDouble.onClick.AddListener(
			() =>{
				onButtonClick(buttonDouble);
			});
		buttonHokom.onClick.AddListener(
			() =>{
				onButtonClick(buttonHokom);
			});
		buttonHokomClose.onClick.AddListener(
			() =>{
				onButtonClick(buttonHokomClose);
			});
		buttonHokom2.onClick.AddListener(
			() => {
				onButtonClick(buttonHokom2);
			});
		buttonFour.onClick.AddListener(
			() => {
				onButtonClick(buttonFour);
			});
		buttonHokomClubs.onClick.AddListener(
			() => {
				onButtonClick(buttonHokomClubs);
			});
		buttonHokomDiamonds.onClick.AddListener(
			() => {
				onButtonClick(buttonHokomDiamonds);
			});
		buttonHokomSpades.onClick.AddListener(
			() => {
				onButtonClick(buttonHokomSpades);
			});
		buttonHokomHearts.onClick.AddListener(
			() => {
				onButtonClick(buttonHokomHearts);
			});
		buttonWala.onClick.AddListener(
			() => {
				onButtonClick(buttonWala);
			});
		buttonToSun.onClick.AddListener(
			() => {
				onButtonClick(buttonToSun);
			});
		buttonBeforeToSun.onClick.AddListener(
			() => {
				onButtonClick(buttonBeforeToSun);
			});
		buttonSun.onClick.AddListener(
			() => {
				onButtonClick(buttonSun);
			});
		buttonTriple.onClick.AddListener(
			() => {
				onButtonClick(buttonTriple);
			});
		buttonQahwa.onClick.AddListener(
			() => {
				onButtonClick(buttonQahwa);
			});
		buttonPass.onClick.AddListener(
			() => {
				onButtonClick(buttonPass);
			});
		// biddingBar is already a RectTransform, so this returns the RectTransform on the same
		// object; showState reads its width to size the buttons.
		biddingBarRect = biddingBar.GetComponent<RectTransform>();
	}

	public void setGameModel(GameModel game)
	{
		this.game = game;
	}

	public void clear()
	{
		// hideContainer runs while state and substate still name the visible set; the calls below
		// then deactivate all nineteen buttons whatever state was shown.
		this.hideContainer ();
		this.isBidder = false;
		buttonConfirmHokom.transform.gameObject.SetActive (false);
		buttonHokomOpen.transform.gameObject.SetActive (false);
		buttonAshkal.transform.gameObject.SetActive (false);
		buttonDouble.transform.gameObject.SetActive (false);
		buttonHokom.transform.gameObject.SetActive (false);
		buttonHokomClose.transform.gameObject.SetActive (false);
		buttonHokom2.transform.gameObject.SetActive (false);
		buttonFour.transform.gameObject.SetActive (false);
		buttonHokomClubs.transform.gameObject.SetActive (false);
		buttonHokomDiamonds.transform.gameObject.SetActive (false);
		buttonHokomSpades.transform.gameObject.SetActive (false);
		buttonHokomHearts.transform.gameObject.SetActive (false);
		buttonToSun.transform.gameObject.SetActive (false);
		buttonBeforeToSun.transform.gameObject.SetActive (false);
		buttonSun.transform.gameObject.SetActive (false);
		buttonTriple.transform.gameObject.SetActive (false);
		buttonQahwa.transform.gameObject.SetActive (false);
		buttonPass.transform.gameObject.SetActive (false);
		buttonWala.transform.gameObject.SetActive (false);
	}

	private bool isShown = false;

	private void hideContainer ()
	{
		// Jumps the panel straight to local y -143 with no tween and keeps x and z, unlike the
		// animated positions used in showState.
		gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, -143f, gameObject.transform.localPosition.z);
        this.isShown = false;
		// Must run before state and substate are zeroed, because hideState looks the buttons up
		// from them. Reversed, the lookup would use state 0, which has no buttons, and the shown
		// ones would stay active.
		this.hideState (this.state);
		this.state = 0;
		this.previousState = 0;
		this.substate = 0;
	}

	private RectTransform biddingBarRect;

	/// <summary>
	/// Maps a state number and the substate to the buttons to show, ordered left to right. With
	/// disabledState true every branch returns an empty array. State 3 and unlisted numbers such as
	/// 26 or 30 also return an empty array. The substate check runs before the switch, so it wins
	/// over any state.
	/// </summary>
	private Button[] getStateButtons (int stateNumber, int substateNumber, bool disabledState)
	{
		Button[] res = new Button[0];
		if (substateNumber == SUBSTATE_HOKOM_OPEN_CLOSE) {
			if(!disabledState){
				res = new Button[]{ buttonHokomOpen, buttonHokomClose };
			}
			return res;
		}
		switch (stateNumber) {
		case 1:{
				//XS XH XP
				if(!disabledState){
					res = new Button[] {buttonSun, buttonHokom, buttonPass};
				}
				break;
			}
		case 2:
			{

				//XS XH XASHKAL XP
				//Sun Hokom [] Pass
				if(!disabledState){
					res = new Button[] {buttonSun, buttonHokom, buttonAshkal, buttonPass};
				}
				break;
			}
		case 3:
			{

				break;
			}
		case 4:
			{
				//XD XP
				if(!disabledState){
					// States 4, 20 and 25 give the same Double/Pass pair, but only 20 and 25 are
					// in onButtonClick's list. In those two states Double opens the Open/Close
					// choice, while in state 4 it sends "double" at once.
					res = new Button[] {buttonDouble, buttonPass};
				}
				break;
			}	
		case 5:
			{
				//XT XP
				if(!disabledState){
					res = new Button[]{buttonTriple, buttonPass};
				}
				break;
			}
		case 6:
			{
				//Qahwa Pass
				if(!disabledState){
					res = new Button[]{buttonQahwa, buttonPass};
				}
				break;
			}
		case 7:
			{
				//To Sun cv Confirm
				if(!disabledState){
					res = new Button[]{buttonToSun, buttonConfirmHokom};
				}
				break;
			}
		case 8:
			{
				//XS XP
				if(!disabledState){
					res = new Button[]{buttonSun, buttonPass};
				}
				break;
			}
		case 9:
			{
				//XS XD XP
				if(!disabledState){
					res = new Button[]{buttonSun, buttonDouble, buttonPass};
				}
				break;
			}
		case 10:
			{
				//XT XP
				if(!disabledState){
					res = new Button[] {buttonBeforeToSun, buttonPass};
				}
				break;
			}
		case 11:
			{
				//XT XD XP
				if(!disabledState){
					res = new Button[] {buttonBeforeToSun, buttonDouble, buttonPass};
				}
				break;
			}	
		case 12:
			{
				//XS HK Wala
				if(!disabledState){
					// Wala fills the pass slot in states 12 and 13, and onButtonClick sends it as
					// a pass.
					res = new Button[]{buttonSun, buttonHokom2, buttonWala};
				}
				break;
			}
		case 13:
			{
				//XSASHKAL HK WALA
				if(!disabledState){
					res = new Button[] {buttonSun, buttonHokom2, buttonAshkal, buttonWala};
				}
				break;
			}
		case 14:
			{
				//XF XP
				if(!disabledState){
					// States 14 and 18 give the same Four/Pass pair, but only 14 makes Four open
					// the Open/Close choice; in 18 it sends "four" directly.
					res = new Button[]{buttonFour, buttonPass};
				}
				break;
			}
		case 15:
			{
				//XS XASHKAL XD XP
				if(!disabledState){
					res = new Button[]{buttonSun, buttonAshkal, buttonDouble, buttonPass};
				}
				break;
			}
		
		case 16:
			{
				//XT XASHKAL XD XP
				if(!disabledState){
					res = new Button[]{buttonBeforeToSun, buttonAshkal, buttonDouble, buttonPass};
				}
				break;
			}
		case 17:
			{
				//XS XASHKAL XP
				if(!disabledState){
					res = new Button[]{buttonSun, buttonAshkal, buttonPass};
				}
				break;
			}
		case 18:
			{
				//XF XP
				if(!disabledState){
					res = new Button[]{buttonFour, buttonPass};
				}
				break;
			}
		case 19:
			{
				//XT XASHKAL XP
				if(!disabledState){
					res = new Button[]{buttonBeforeToSun, buttonAshkal, buttonPass};
				}
				break;
			}
		case 20:
			{
				//XD XP
				if(!disabledState){
					res = new Button[]{buttonDouble, buttonPass};
				}
				break;
			}	
		case 21:
			{
				if(!disabledState){
					// States 21 to 24 each leave out one suit: 21 omits clubs, 22 diamonds, 23
					// hearts and 24 spades. 31–34 and 41–44 follow the same pattern with Triple or
					// Qahwa in the last slot, and 51–54 give the three suits alone.
					res = new Button[]{buttonHokomDiamonds, buttonHokomSpades, buttonHokomHearts, buttonToSun};
				}
				break;
			}
		case 22:
			{
				//XCLUBS XSPADES XHEARTS XSUN
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomSpades, buttonHokomHearts, buttonToSun};
				}
				break;
			}
		case 23:
			{
				//XCLUBS XDIAMONDS XSPADES XSUN
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomSpades, buttonToSun};
				}
				break;
			}
		case 24:
			{
				//XCLUBS XDIAMONDS XHEARTS XSUN
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomHearts, buttonToSun};
				}
				break;
			}
		case 31:
			{
				//XDIAMONDS XSPADES XHEARTS XTRIPLE
				if(!disabledState){
					res = new Button[]{buttonHokomDiamonds, buttonHokomSpades, buttonHokomHearts, buttonTriple};
				}
				break;
			}
		case 32:
			{
				//XCLUBS XSPADES XHEARTS XTRIPLE
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomSpades, buttonHokomHearts, buttonTriple};
				}
				break;
			}
		case 33:
			{
				//XCLUBS XDIAMONDS XSPADES XTRIPLE
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomSpades, buttonTriple};
				}
				break;
			}

		case 34:
			{
				//XCLUBS XDIAMONDS XHEARTS XTRIPLE
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomHearts, buttonTriple};
				}
				break;
			}
		case 41:
			{
				//XDIAMONDS XSPADES XHEARTS XQAHWA
				if(!disabledState){
					res = new Button[]{buttonHokomDiamonds, buttonHokomSpades, buttonHokomHearts, buttonQahwa};
				}
				break;
			}
		case 42:
			{
				//XCLUBS XSPADES XHEARTS XQAHWA
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomSpades, buttonHokomHearts, buttonQahwa};
				}
				break;
			}
		case 43:
			{
				//XCLUBS XDIAMONDS XSPADES XQAHWA
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomSpades, buttonQahwa};
				}
				break;
			}
		case 44:
			{
				//XCLUBS XDIAMONDS XHEARTS XQAHWA
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomHearts, buttonQahwa};
				}
				break;
			}
		case 51:
			{
				//XDIAMONDS XSPADES XHEARTS
				if(!disabledState){
					res = new Button[]{buttonHokomDiamonds, buttonHokomSpades, buttonHokomHearts};
				}
				break;
			}
		case 52:
			{
				//XCLUBS XSPADES XHEARTS
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomSpades, buttonHokomHearts};
				}
				break;
			}
		case 53:
			{
				//XCLUBS XDIAMONDS XSPADES
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomSpades};
				}
				break;
			}
		case 54:
			{
				//XCLUBS XDIAMONDS XHEARTS
				if(!disabledState){
					res = new Button[]{buttonHokomClubs, buttonHokomDiamonds, buttonHokomHearts};
				}
				break;
			}
		case 25:{
				//XD XP
				if(!disabledState){
					res = new Button[] {buttonDouble, buttonPass};
				}
				break;
			}
		}

		return res;
	}

	/// <summary>
	/// Activates the state's buttons, splits the bar width evenly among them and tweens the panel.
	/// Example: with a bar 640 wide and four buttons, each section is 160 wide, centres fall at
	/// -240, -80, 80 and 240, and each button is 150 wide, leaving 10-unit gaps. With disabledState
	/// true no buttons are returned, so only the downward slide happens.
	/// </summary>
	private void showState (int state, bool disabledState=false)
	{

		Button[] buttons = getStateButtons (state, this.substate, disabledState);
		int btnCount = buttons.Length;
		float btnWidth = biddingBarRect.rect.width;

		// With zero buttons this gives infinity, but the loop then never runs, so the value goes
		// unused.
		float buttonSectionWidth = btnWidth / btnCount;
		for (int i = 0; i < buttons.Length; i++)
		{
			// Turns the Button component back on, since onButtonClick switches it off after a
			// click.
			buttons[i].enabled = true;
			buttons[i].gameObject.SetActive(true);
			// Sections are laid out from -320 rightwards; the x goes into the world position,
			// while y and z keep their current values.
			float buttonX = -320+buttonSectionWidth/2+i*buttonSectionWidth;
			buttons[i].gameObject.transform.position = new Vector3(buttonX, buttons[i].gameObject.transform.position.y, buttons[i].gameObject.transform.position.z); 
			RectTransform rt = buttons[i].GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(buttonSectionWidth-10.0f, rt.sizeDelta.y);
		}

		if (disabledState) {
			// With snapping on, DOLocalMoveY rounds the tweened position to whole units. The
			// disabled slide goes down to -145 easing in, the active one rises to -43 easing out,
			// and both take half a second.
			transform.DOLocalMoveY(-145, 0.5f, true).SetEase(Ease.InQuart);
		} else {
			transform.DOLocalMoveY(-43, 0.5f, true).SetEase(Ease.OutQuart);
		}
	}

	/// <summary>
	/// Deactivates the buttons for the given state under the current substate, so the substate must
	/// still be the one that was used when they were shown.
	/// </summary>
	private void hideState (int state)
	{
        Button[] rawButtons = this.getStateButtons(state, this.substate, false);
		foreach(Button button in rawButtons)
		{
			button.gameObject.SetActive(false);
		}
		Button[] disabledButtons = this.getStateButtons(state, this.substate, true);
		foreach(Button button in disabledButtons)
        {
			button.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Spectators and an empty bidder list hide everything. A changed state replaces the shown set,
	/// but state 3 only replaces it when the current state is 0 or -1. Otherwise the old state
	/// stays recorded, and if this player has just dropped out of the bidders the panel slides down
	/// with no buttons. The set shown depends only on the state, not on whether this player is a
	/// bidder.
	/// </summary>
	public void updateState (int myPlayerID, List<int> bidder, int newState)
	{
		if(this.game.isSpectator())
		{
			this.hideContainer();
		}
		else
		{
			if(bidder.Count() == 0)
			{
				this.hideContainer();
			}
			else
			{
				bool bi = bidder.Contains(myPlayerID);
				if(newState != this.state)
				{
					// Example: from state 0, a 3 is stored and nothing is shown because state 3
					// has no buttons; from state 5, a 3 leaves state at 5.
					if(newState != 3 || this.state == -1 || this.state == 0)
					{
						this.hideState(this.state);
						this.state = newState;
						this.substate = 0;
						if(this.state != 3)
						{
							this.showState(this.state);
						}
					}
					else if(this.isBidder && !bi)
					{
						this.hideState(this.state);
						this.showState(this.state, true);
					}
				}
				// Stored after the comparison above, so the else-if still sees the value from the
				// previous call.
				isBidder = bi;
			}
		}
	}

	/// <summary>
	/// Builds one Hashtable of flags from the clicked button. Each path either sends the flags once
	/// and slides the panel down, returns early to offer the Open/Close choice, or throws for a
	/// button this class doesn't own.
	/// </summary>
	public void onButtonClick (Button button)
	{
		Hashtable data = new Hashtable ();
		// In states 9, 14, 15, 20 and 25, Double or Four does not bid at once; the bar switches to
		// Open and Close, and the later click sends h_o or h_c instead.
		var isDisableableButton = new[] { 9, 14, 15, 20, 25 }.Contains(state);
        //XS XH XASHKAL XP XD XS XT XFOUR XSUN XCLUBS XDIAMONDS XSPADES XHEARTS XTRIPLE XQAHWA  XBC XBS XWALA
            if (button == buttonSun)
            {
                data.Add("sun", true);
            }
            else if (button == buttonHokom)
            {
                data.Add("hokom", true);
            }
            else if (button == buttonAshkal)
            {
                data.Add("ashkal", true);
            }
            else if (button == buttonDouble)
            {
                if (isDisableableButton)
                {
                    // Hides while substate is still 0 so the current set is found, then sets the
                    // substate so showState draws only Open and Close; state itself is unchanged.
                    this.hideState(this.state);
                    this.substate = SUBSTATE_HOKOM_OPEN_CLOSE;
                    this.showState(this.state);
                    return;
                }
                else
                {

                    data.Add("double", true);
                }
            }
            else if (button == buttonFour)
            {
                if (isDisableableButton)
                {
                    this.hideState(this.state);
                    this.substate = SUBSTATE_HOKOM_OPEN_CLOSE;
                    this.showState(this.state);
                    return;
                }
                else
                {

                    data.Add("four", true);
                }
            }
            else if (button == buttonTriple)
            {
                data.Add("triple", true);
            }
            else if (button == buttonQahwa)
            {
                data.Add("qahwa", true);
            }
            //New for change Hokom State
            else if (button == buttonToSun)
            {
                // To Sun and Before To Sun send the same message as Sun.
                data.Add("sun", true);
            }
            else if (button == buttonBeforeToSun)
            {
                data.Add("sun", true);
            }
            else if (button == buttonHokom2)
            {
                data.Add("hokom", true);
            }
            //New for Change Hokom State
            else if (button == buttonConfirmHokom)
            {
                //Cancel
                data.Add("pass", true);

            }
            //For hokom state 21-24
            else if (button == buttonHokomClubs)
            {
                data.Add("hokom", true);
                // The suit goes out as the string from SUITMethods.toStringRepresentation, next to
                // the hokom flag.
                string suit = SUITMethods.toStringRepresentation(SUIT.CLUBS);
                data.Add("suit", suit);
            }
            else if (button == buttonHokomDiamonds)
            {
                data.Add("hokom", true);
                string suit = SUITMethods.toStringRepresentation(SUIT.DIAMONDS);
                data.Add("suit", suit);
            }
            else if (button == buttonHokomSpades)
            {
                data.Add("hokom", true);
                string suit = SUITMethods.toStringRepresentation(SUIT.SPADES);
                data.Add("suit", suit);
            }
            else if (button == buttonHokomHearts)
            {
                data.Add("hokom", true);
                string suit = SUITMethods.toStringRepresentation(SUIT.HEARTS);
                data.Add("suit", suit);
            }
            else if(button == buttonHokomOpen)
            {
                // Open and Close send only h_o or h_c; no double or four flag goes with them.
                data.Add("h_o", true);
            }
            else if(button == buttonHokomClose)
            {
                data.Add("h_c", true);
            }
            else if (button == buttonPass)
            {
                data.Add("pass", true);
            }
            else if (button == buttonWala)
            {
                data.Add("pass", true);
            }
            else
            {
                // Every button wired in Awake is handled above, so this is reached only when the
                // method is called directly with another button.
                throw new System.ArgumentException("incorrect button " + button);
            }


		// Switches off only the clicked Button component; the other buttons stay active while
		// showState slides the panel down to -145.
		button.enabled = false;
		showState(this.state, true);
		// Cleared so that a following updateState to state 3 does not repeat the slide-down for
		// this player.
		this.isBidder = false;
		// Sent last, after the local buttons and panel have been updated.
		this.game.sendBidding (data);


	}





}
