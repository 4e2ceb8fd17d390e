/*
 * Holds one onboarding page: it sets the title and body text, loads the image through ImageCacher
 * into either a clickable or a plain RawImage, forwards its buttons to OnboardManagerUGUI with its
 * own screenNumber, and on Browse opens the page's link and reports the click.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnboardScreenUGUI : MonoBehaviour
{
	public int screenNumber { get; set; }
    public TextMeshProUGUI title;
    public TextMeshProUGUI body;
    public RawImage image;
    public RawImage imageClickable;
    public string imageHyperLinkURL;
    public string imageURL;
    public string imageID;

    public OnboardManagerUGUI manager;

    /// <summary>
    /// Falls back to a scene object named OnboardingManagerUGUI when no manager was assigned; if
    /// none exists the GetComponent call on null throws and the error is only logged.
    /// </summary>
    private void Start()
    {
        if (manager == null)
        {
            try
            {
                Debug.LogWarning("___# OnboardingManagerUGUI instance have null manager, trying to seek it through gameobject.find");
                manager = GameObject.Find("OnboardingManagerUGUI").GetComponent<OnboardManagerUGUI>();
            }
            catch (Exception ex)
            {
                Debug.LogError("XXX# onboardScreenUGUI instatnce has no manager, error = <" + ex.ToString() + ">");
            }
        }
    }

    public void Browse()
    {
        // "false" is the no-link value AddScreen stores when the entry has no image-url.
        if (imageHyperLinkURL == "false")
            return;

        Debug.Log("___# opening webPage: <" + imageHyperLinkURL + ">");
        Application.OpenURL(imageHyperLinkURL);

        if (manager.OnboardingTypeIsAnnouncements())
            KUtil.TrackEvent("Announcements", "Click", imageID);
        else
            KUtil.TrackEvent("Ads", "Click", imageID);
    }

    public void AddImage(string imageID, string url)
    {
        // If either argument is null or empty nothing is stored or loaded, and the image objects
        // keep their prefab state.
        if (!string.IsNullOrEmpty(imageID) && !string.IsNullOrEmpty(url))
        {
            this.imageID = imageID;
            imageURL = url;
            LoadImage(imageID, url);
        }
    }

    void LoadImage(string imageID, string url)
    {
        Singleton<ImageCacher>.Instance.LoadImage(imageID, url, sprite =>
        {
            // A null sprite changes nothing. The choice of image reads imageHyperLinkURL when the
            // callback runs, so the link must be set before AddImage.
            if (sprite != null)
            {
                if (imageHyperLinkURL != "false")           //if the URL was not null or false, set the clickable image
                {
                    imageClickable.texture = sprite.texture;
                    imageClickable.gameObject.SetActive(true);
                    image.gameObject.SetActive(false);
                }
                else                                        //else set the regular image
                {
                    image.texture = sprite.texture;
                    image.gameObject.SetActive(true);
                    imageClickable.gameObject.SetActive(false);
                }
            }

        }, storeLocally: true);
    }

    public void ShowNext()
    {
        manager.ShowNext(screenNumber);
    }
    public void ShowPrev()
    {
        manager.ShowPrev(screenNumber);
    }

    public void Exit()
    {
        manager.OnExitButtonClicked();
    }

    public void SetTitle(string titleText)
    {
        title.text = titleText;
    }

    public void SetBody(string bodyText)
    {
        body.text = bodyText;
    }
}
