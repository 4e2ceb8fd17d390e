/*
 * Shows onboarding announcements or ads as a row of swipeable pages inside a popup that slides in
 * from the top. LoadAnnouncements or LoadAds builds one page per titled entry through AddScreen,
 * adds pagination dots and sets the next, previous and exit icons from the page count. ShowNext
 * and ShowPrev, reached from buttons, pages or swipes read in LateUpdate, slide pages and move
 * screenDisplayedNum, and swipeDone blocks a new move until the current page is back near its
 * origin. OnExitButtonClicked stops input, slides the popup away and reports the last page.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LitJson;

public class OnboardManagerUGUI : MonoBehaviour
{
    public GameObject content;
    public List<GameObject> screens;
    public List<GameObject> paginationList;
    public RectTransform paginationObject;
    public float paginationSpeed;
    /// <summary>
    /// Index of the page shown, shared by screens and paginationList; only ShowNext and ShowPrev
    /// change it.
    /// </summary>
    public int screenDisplayedNum;
    /// <summary>
    /// False from the start of a page move until LateUpdate sees the current page within 100 units
    /// of its origin.
    /// </summary>
    bool swipeDone;
    /// <summary>
    /// X offset for the next page AddScreen creates; grows by 691 per page.
    /// </summary>
    float screenXpos;
    public GameObject onboardScreen;
    public GameObject father;
    public GameObject nextIcon;
    public GameObject prevIcon;
    public GameObject exitIcon;
    public GameObject dot;
    /// <summary>
    /// screenCounter becomes each page's screenNumber; numberOfSelectedScreens counts the pages
    /// loaded and decides when the exit icon replaces the next icon.
    /// </summary>
    int screenCounter = 0;
    int numberOfSelectedScreens = 0;
    bool isLoadedFromAnnouncements;
    Vector3 startPos;
    float minSwipeDistX;
    float minSwipeDistY;
    float maxButtonPress;
    bool isTouch;
    /// <summary>
    /// Set by page moves and exit; LateUpdate spends its next frame clearing it instead of reading
    /// touches, so the press that caused a move is not also read as a swipe or tap.
    /// </summary>
    bool isButtonPressed = false;
    bool detectSwipeEvent = false;
    float swipeDistHorizontal;
    float swipeDistVertical;

    /// <summary>
    /// Thresholds follow screen width with integer division: at 1080 pixels a swipe needs more than
    /// 90 and a tap must move less than 54 on both axes.
    /// </summary>
    void Start()
    {
        swipeDone = true;
        minSwipeDistX = minSwipeDistY = Screen.width / 12;
        maxButtonPress = Screen.width / 20;
    }

    public bool OnboardingTypeIsAnnouncements()
    {
        return isLoadedFromAnnouncements;
    }

    /// <summary>
    /// Resets input and the page count, slides the popup away, then reports the last page's image
    /// ID; only announcement images are deleted from ImageCacher, while ad images stay cached.
    /// </summary>
    public void OnExitButtonClicked()
    {
        isButtonPressed = true;
        detectSwipeEvent = false;
        numberOfSelectedScreens = 0;
        gameObject.GetComponent<PopupUI>().SlideToTop();

        if (isLoadedFromAnnouncements)
        {
            for (int i = 0; i < screens.Count; i++)
            {
                string imageID = screens[i].GetComponent<OnboardScreenUGUI>().imageID;
                Singleton<ImageCacher>.Instance.DeleteCachedImage(imageID);
            }
                                    
            string LastImageTitle = screens[screens.Count-1].GetComponent<OnboardScreenUGUI>().imageID;
            KUtil.TrackEvent("Announcements", "Seen", LastImageTitle);
        }
        else
        {
            string LastImageTitle = screens[screens.Count - 1].GetComponent<OnboardScreenUGUI>().imageID;
            KUtil.TrackEvent("Ads", "Seen", LastImageTitle);
        }
    }

    /// <summary>
    /// Only the first touch counts. A move past minSwipeDistX turns a page by the sign of the x
    /// change, positive calling ShowNext and negative ShowPrev, and isTouch limits that to one page
    /// per touch; an upward move past minSwipeDistY only sets isTouch. On release, distances under
    /// maxButtonPress on both axes count as a tap and open the current page's link through Browse.
    /// </summary>
    void LateUpdate()
    {
        if (detectSwipeEvent == true)
        {
            if (isButtonPressed == false)
            {
                if (screens.Count > 0)
                {

                    Input.simulateMouseWithTouches = true;
                    if (Vector3.Distance(screens[screenDisplayedNum].GetComponent<RectTransform>().localPosition, Vector3.zero) <= 100.0f)
                    {
                        swipeDone = true;
                    }
                    if (Input.touchCount > 0)
                    {
                        Touch touch = Input.touches[0];
                        switch (touch.phase)
                        {
                            case TouchPhase.Began:
                                startPos = touch.position;
                                // Distances are reset on each new touch so a tap is not judged by
                                // the previous swipe.
                                swipeDistHorizontal = 0;
                                swipeDistVertical = 0;
                                break;
                            case TouchPhase.Moved:
                                swipeDistHorizontal = (new Vector3(touch.position.x, 0, 0) - new Vector3(startPos.x, 0, 0)).magnitude;
                                swipeDistVertical = (new Vector3(0, touch.position.y, 0) - new Vector3(0, startPos.y, 0)).magnitude;
                                if (swipeDistHorizontal > minSwipeDistX)
                                {
                                    float swipeValue = Mathf.Sign(touch.position.x - startPos.x);
                                    if (swipeValue > 0 && !isTouch)                //Left swipe
                                    {
                                        isTouch = true;
                                        ShowNext(screenDisplayedNum);
                                    }
                                    else if (swipeValue < 0 && !isTouch)          //Right swipe
                                    {
                                        isTouch = true;
                                        ShowPrev(screenDisplayedNum);
                                    }
                                }
                                if (swipeDistVertical > minSwipeDistY)
                                {
                                    float swipeValue = Mathf.Sign(touch.position.y - startPos.y);
                                    if (swipeValue > 0 && !isTouch)               //Up swipe
                                    {
                                        isTouch = true;
                                    }
                                }
                                break;
                            case TouchPhase.Ended:

                                isTouch = false;

                                if (swipeDistHorizontal < maxButtonPress && swipeDistVertical < maxButtonPress)
                                {
                                    screens[screenDisplayedNum].GetComponent<OnboardScreenUGUI>().Browse();
                                }
                                break;
                        }
                    }
                }
            }
            else
            {
                isButtonPressed = false;
            }
        }
    }

    /// <summary>
    /// Returns while a move is running. swipeDone is cleared before the bounds test, so at the last
    /// page it stays false until LateUpdate sees that page still in place. Example with three
    /// pages: moving from 1 to 2 reaches numberOfSelectedScreens - 1, so next hides and exit shows.
    /// </summary>
    public void ShowNext(int screenNum)
    {
        if (!swipeDone)
            return;
        isButtonPressed = true;
        swipeDone = false;
        int nextScreen = screenNum + 1;

        if (nextScreen >= screens.Count)
            return;

        screens[screenNum].GetComponent<RectTransform>().RectSlideToRight(.4f);
        screens[nextScreen].GetComponent<RectTransform>().RectSlideFromLeft(.4f);

        paginationList[screenNum].GetComponent<Toggle>().isOn = false;
        paginationList[nextScreen].GetComponent<Toggle>().isOn = true;

        if (nextScreen >= 1)
        {
            prevIcon.SetActive(true);
        }

        if (nextScreen == numberOfSelectedScreens - 1)
        {
            nextIcon.SetActive(false);
            exitIcon.SetActive(true);
        }

        screenDisplayedNum++;
    }
    
    /// <summary>
    /// Parameterless overload for buttons, using the page now shown.
    /// </summary>
    public void ShowNext()
    {
        ShowNext(screenDisplayedNum);
    }

    /// <summary>
    /// Mirror of ShowNext: the current page slides left, the previous one comes in from the right,
    /// the previous icon hides on reaching page 0, and the next icon is shown again on any move
    /// back within range.
    /// </summary>
    public void ShowPrev(int screenNum)
    {
        if (!swipeDone)
            return;
        isButtonPressed = true;
        swipeDone = false;
        Debug.Log("Showing Previous Screen");
        int prevScreen = screenNum - 1;
        if (prevScreen < 0)
            return;

        screens[screenNum].GetComponent<RectTransform>().RectSlideToLeft(.4f);
        screens[prevScreen].GetComponent<RectTransform>().RectSlideFromRight(.4f);

        paginationList[screenNum].GetComponent<Toggle>().isOn = false;
        paginationList[prevScreen].GetComponent<Toggle>().isOn = true;

        if (prevScreen == 0)
        {
            prevIcon.SetActive(false);
        }

        if (prevScreen <= numberOfSelectedScreens - 1)
        {
            nextIcon.SetActive(true);
        }

        screenDisplayedNum--;
    }

    public void ShowPrev()
    {
        ShowPrev(screenDisplayedNum);
    }

    /// <summary>
    /// Entries without a title key, such as those emptied by OnboardCheckerUGUI, make no page. With
    /// zero pages the popup is not shown and swipes stay off; with one, only exit shows; with more,
    /// only next.
    /// </summary>
    public void LoadAnnouncements(JsonData serverResponse)
    {
        if (!serverResponse.Keys.Contains("screens"))
        {
            Debug.LogError("___# ServerResponse does not contain <screens>");
            return;
        }

        isLoadedFromAnnouncements = true;
        JsonData screensList = serverResponse["screens"];
        for (int i = 0; i < screensList.Count; i++)
        {
            if (screensList[i].Keys.Contains("title"))
            {
                Debug.Log("___# Screen: <" + JSONUtil.GetPrettyJsonData( screensList[i]) + "> has been sent to AnnouncementsScreen()");
                AddScreen(screensList[i]);
                numberOfSelectedScreens++;
            }
        }
        if (numberOfSelectedScreens > 0)
        {
            detectSwipeEvent = true;
            CreateDotsBar(numberOfSelectedScreens);
            gameObject.GetComponent<PopupUI>().SlideFromTop();
        }
        if (numberOfSelectedScreens == 1)
        {
            nextIcon.SetActive(false);
            prevIcon.SetActive(false);
            exitIcon.SetActive(true);
        }
        else if (numberOfSelectedScreens > 1)
        {
            nextIcon.SetActive(true);
            prevIcon.SetActive(false);
            exitIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Same as LoadAnnouncements except that the flag is cleared, so AddScreen uses the Ad_ prefix
    /// and exit leaves the images cached.
    /// </summary>
    public void LoadAds(JsonData serverResponse)
    {
        if (!serverResponse.Keys.Contains("screens"))
        {
            Debug.LogError("___# ServerResponse does not contain <screens>");
            return;
        }

        isLoadedFromAnnouncements = false;
        JsonData screensList = serverResponse["screens"];
        for (int i = 0; i < screensList.Count; i++)
        {
            if (screensList[i].Keys.Contains("title"))
            {
                Debug.Log("___# Screen title: <" + screensList[i]["title"].ToString() + "> has been sent to AddScreen()");

                AddScreen(screensList[i]);
                numberOfSelectedScreens++;
            }
        }
        if (numberOfSelectedScreens > 0)
        {
            detectSwipeEvent = true;
            CreateDotsBar(numberOfSelectedScreens);
            gameObject.GetComponent<PopupUI>().SlideFromTop();
        }
        if (numberOfSelectedScreens == 1)
        {
            nextIcon.SetActive(false);
            prevIcon.SetActive(false);
            exitIcon.SetActive(true);
        }
        else if (numberOfSelectedScreens > 1)
        {
            nextIcon.SetActive(true);
            prevIcon.SetActive(false);
            exitIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Dot i sits at x = -20 * i with the first one on, and the bar then moves right by 10 for each
    /// dot after the first. Example: three dots at 0, -20 and -40 shift the bar by +20, putting the
    /// middle dot at the bar's former x.
    /// </summary>
    void CreateDotsBar(int numOfDots)
    {
        bool firstDot = true;
        int xPosition = 0;
        int xPos = 0;
        for (int i = 0; i < numOfDots; i++)
        {
            if (firstDot)
            {
                firstDot = false;
                GameObject dotHolder = Instantiate(dot);
                Vector3 pos = dotHolder.transform.localPosition;
                pos.x = xPosition;
                dotHolder.transform.SetParent(paginationObject.transform, false);
                dotHolder.transform.localPosition = paginationObject.transform.localPosition;
                dotHolder.transform.localPosition = pos;
                dotHolder.transform.localScale = new Vector3(1, 1, 1);
                paginationList.Add(dotHolder);
                paginationList[i].GetComponent<Toggle>().isOn = true;
                xPosition = xPosition - 20;
            }
            else
            {
                GameObject dotHolder = Instantiate(dot);
                Vector3 pos = dotHolder.transform.localPosition;
                pos.x = xPosition;
                dotHolder.transform.SetParent(paginationObject.transform, false);
                dotHolder.transform.localPosition = paginationObject.transform.localPosition;
                dotHolder.transform.localPosition = pos;
                dotHolder.transform.localScale = new Vector3(1, 1, 1);
                paginationList.Add(dotHolder);
                paginationList[i].GetComponent<Toggle>().isOn = false;
                xPosition = xPosition - 20;
                xPos = xPos + 10;
            }
        }
        Vector3 v = paginationObject.transform.localPosition;
        v.x = xPos + paginationObject.transform.localPosition.x;
        paginationObject.transform.localPosition = v;
    }

    /// <summary>
    /// The page is parented under father and offset by screenXpos; its image ID uses the same
    /// Announcement_ or Ad_ prefix OnboardCheckerUGUI cached the image under, so the load can come
    /// from cache. The entry must have title, body and image keys.
    /// </summary>
    void AddScreen(JsonData screen)
    {
        GameObject screenHolder = Instantiate(onboardScreen);
        screenHolder.transform.SetParent(father.transform, false);
        screenHolder.transform.localPosition = father.transform.localPosition;
        screenHolder.transform.localPosition += new Vector3(screenXpos, 0, 0);
        screenHolder.transform.localScale = new Vector3(1, 1, 1);
        string screenImageTitle;

        if (isLoadedFromAnnouncements)
            screenImageTitle = "Announcement_" + screen["title"].ToString();
        else
            screenImageTitle = "Ad_" + screen["title"].ToString();

        screenHolder.GetComponent<OnboardScreenUGUI>().SetTitle(screen["title"].ToString());
        screenHolder.GetComponent<OnboardScreenUGUI>().SetBody(screen["body"].ToString());
        screenHolder.GetComponent<OnboardScreenUGUI>().screenNumber = screenCounter;

        // A missing image-url is stored as the string "false", which OnboardScreenUGUI tests to
        // turn the link off.
        if (screen.Keys.Contains("image-url"))
            screenHolder.GetComponent<OnboardScreenUGUI>().imageHyperLinkURL = screen["image-url"].ToString();
        else
            screenHolder.GetComponent<OnboardScreenUGUI>().imageHyperLinkURL = "false";

        // imageHyperLinkURL is set before AddImage because the image callback reads it to choose
        // the clickable or plain image.
        screenHolder.GetComponent<OnboardScreenUGUI>().AddImage(screenImageTitle, screen["image"].ToString());
        screenHolder.GetComponent<OnboardScreenUGUI>().manager = this;
        screens.Add(screenHolder);

        // 691 units per page lays pages side by side, with the first at offset 0.
        screenXpos += 691;
        screenCounter += 1;
    }
}
