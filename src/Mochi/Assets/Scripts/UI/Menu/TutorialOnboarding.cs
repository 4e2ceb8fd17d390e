/*
 * Shows onboarding screens that can be swiped through, for players who have neither saved
 * credentials nor the _SawOnboarding flag. Update reads the first touch each frame. A horizontal
 * swipe past a threshold based on screen width moves one screen forward or back, and a tap moves
 * forward. Each page change slides the screen RectTransforms, moves the pagination toggle, snaps
 * the pagination strip when crossing between the fourth and fifth screens, and logs each screen
 * once. Done stores the flag and hides the content.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TutorialOnboarding : MonoBehaviour {
    public GameObject content;
    public List<GameObject> screens;

    public List<GameObject> paginationList;
    public RectTransform paginationObject;
    private Vector3 targetForPagination;
    public float paginationSpeed;

	/// <summary>
	/// Gates ShowNext and ShowPrev; cleared on each attempt and restored by Update once the current
	/// screen sits near the centre.
	/// </summary>
	bool swipeDone;
    public int screenDisplayedNum;
    public Button doneButton;
 
	bool paginationSnap;
    private List<int> loggedScreens = new List<int>();

	Vector3  startPos;

    float minSwipeDistX;
	float minSwipeDistY;

	private float maxButtonPress;

	float swipeDistHorizontal;
	float swipeDistVertical;
    /// <summary>
    /// Allows at most one page change per touch; reset when the finger lifts.
    /// </summary>
    bool isTouch;


    // Use this for initialization
    void Start()
    {
        swipeDone = true;

		// Integer division on pixel width: at 1080 px, a swipe must pass 90 px, and a tap must
		// stay under 54 px on both axes.
		minSwipeDistX = minSwipeDistY =   Screen.width / 12;
		maxButtonPress = Screen.width / 20;
        doneButton.onClick.AddListener(OnDoneClick);

        if (isNewPlayer())
        {
            content.SetActive(true);
            LogScreenToAnalytics(0);
        }
    }

    void OnDoneClick()
    {
        PlayerPrefs.SetInt("_SawOnboarding", 1);
        OnboardCheckerUGUI.isFirstTimeForUserIntoApp = true;
        content.SetActive(false);
        KUtil.TrackEvent("Tutorial Onboarding", "Completed", "True", 0);
    }

    /// <summary>
    /// Saved Login and Password keys mark an existing player even if onboarding was never finished.
    /// </summary>
    bool isNewPlayer()
    {
        // if they are logged in already, they aren't new
        if (PlayerPrefs.HasKey("Login") && PlayerPrefs.HasKey("Password"))
        {
            return false;
        }
        else
        {
            if (PlayerPrefs.GetInt("_SawOnboarding", 0) == 0)
            {
                return true;
            }
            else
                return false;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Re-arms paging once the shown screen is within 100 units of the origin, i.e. its slide
        // has nearly finished.
        if (Vector3.Distance(screens[screenDisplayedNum].GetComponent<RectTransform>().localPosition, Vector3.zero) <= 100)
        {
            swipeDone = true;
        }

		if(paginationSnap){
			paginationObject.localPosition = Vector3.MoveTowards(paginationObject.localPosition, targetForPagination, paginationSpeed * Time.deltaTime);
		}

		// Snapping stops once the strip is within 0.1 units of its target.
		if(Vector3.Distance(paginationObject.localPosition, targetForPagination) <= 0.1){
			paginationSnap = false;
		}

		if(content.activeSelf && Input.touchCount > 0){
            Touch touch = Input.touches[0];
            switch (touch.phase)
            {
                case TouchPhase.Began: // we need the start position of the gesture
                    startPos = touch.position;

                    swipeDistHorizontal = 0;
                    swipeDistVertical = 0;

                    break;

                case TouchPhase.Moved: // check to make sure the gesture has a large enough magnitude to be considered a swipe
                    // Calculating the length of the swipes
					swipeDistHorizontal = (new Vector3(touch.position.x, 0, 0) - new Vector3(startPos.x, 0, 0)).magnitude;
					swipeDistVertical = (new Vector3(0, touch.position.y, 0) - new Vector3(0, startPos.y, 0)).magnitude;

                    // Checking if Horizontal Swipe Is Valid
					if (swipeDistHorizontal > minSwipeDistX)
                    {
                        // A finger moving right calls ShowNext and left calls ShowPrev. At 1080
                        // px, a 100 px drag passes the 90 px threshold.
                        float swipeValue = Mathf.Sign(touch.position.x - startPos.x);
                        if (swipeValue > 0)//right swipe
                        {
                            if (!isTouch)
                            {
                                isTouch = true;
								ShowNext(screenDisplayedNum);
                            }
                        }
                        else if (swipeValue < 0)//left swipe
                        {
                            if (!isTouch)
                            {
                                isTouch = true;
								ShowPrev(screenDisplayedNum);
                            }
                        }
                        
                    }
                    //Checking if vertical swipe is valid
					if (swipeDistVertical > minSwipeDistY)
                    {
                        // An upward swipe only sets isTouch, which blocks any page change for the
                        // rest of that touch.
                        float swipeValue = Mathf.Sign(touch.position.y - startPos.y);
                        if (swipeValue > 0) //up swipe
                        {
                            if (!isTouch)
                            {
                                isTouch = true;
                            }
                        }
                    }
                    break;

                case TouchPhase.Ended:
                    isTouch = false; // get rid of the "swipe in progress" flag

					// A touch that barely moved counts as a tap and advances one screen.
					if (swipeDistHorizontal < maxButtonPress && swipeDistVertical < maxButtonPress)
                    {
                        ShowNext(screenDisplayedNum);
                    }
                    //else: the finger has moved enough to avoid triggering anything. Ignore it.

                    break;
            }
		}
	}

    void ShowNext(int screenNum) {
        if (!swipeDone)
            return;
        else
            swipeDone = false;
        
        // swipeDone is cleared before the bounds check, so on the last screen it stays false until
        // Update finds that screen centred again.
        int nextScreen = screenNum + 1;

        if (nextScreen >= screens.Count)
        {
            return;
        }

        screens[screenNum].GetComponent<RectTransform>().RectSlideToRight(0.4f);
        screens[nextScreen].GetComponent<RectTransform>().RectSlideFromLeft(0.4f);

        paginationList[screenNum].GetComponent<Toggle>().isOn = false;
        paginationList[nextScreen].GetComponent<Toggle>().isOn = true;

        // Reaching index 4 moves the pagination strip to y -421; going back to index 3 in ShowPrev
        // moves it to y -515.
        if(nextScreen == 4){
            targetForPagination = new Vector3(0, -421, 0);
            paginationSnap = true;
        }

        // The index changes only after the bounds check, so it stays within 0 to screens.Count -
        // 1.
        screenDisplayedNum++;
        LogScreenToAnalytics(nextScreen);
    }

    void ShowPrev(int screenNum) {
        if (!swipeDone)
            return;
        else
            swipeDone = false;
        Debug.Log("Showing Previous Screen");
        
        int prevScreen = screenNum - 1;

        if (prevScreen < 0)
            return;

        screens[screenNum].GetComponent<RectTransform>().RectSlideToLeft(0.4f);
        screens[prevScreen].GetComponent<RectTransform>().RectSlideFromRight(0.4f);

        paginationList[screenNum].GetComponent<Toggle>().isOn = false;
        paginationList[prevScreen].GetComponent<Toggle>().isOn = true;

        if(prevScreen == 3){
            targetForPagination = new Vector3(0, -515, 0);
            paginationSnap = true;
        }
        screenDisplayedNum--;
	}

    private void LogScreenToAnalytics(int screenNum)
    {
        // each screen will only be logged once
        if (loggedScreens.Contains(screenNum))
        {
            return;
        }

        KUtil.TrackEvent("Tutorial Onboarding", "Screen Seen", screenNum.ToString(), 0);

        // The set persists for this object's lifetime, so going back and forward again does not
        // log a screen twice.
        loggedScreens.Add(screenNum);
    }
}
