// The services that live through every scene (deep links, push tags, in-app purchases), the login screen's first-run
// tutorial, and the menu's announcements and ads, referral popups and "rate the app" prompt.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    // ---- -1 Intilaizer: each service is its own root, kept by DontDestroyOnLoad ----
    static partial void InitializerServices(GameObject root)
    {
        Root("BranchHandler", typeof(BranchHandler));
        Root("OneSignalInit", typeof(OneSignalInit));
        Root("IAPController", typeof(IAPController));
    }

    // ---- 02 Login: the tutorial pages, hidden until TutorialOnboarding shows them to a new player ----
    static partial void LoginTutorial(GameObject canvas)
    {
        TutorialOnboarding tutorial = Add<TutorialOnboarding>(canvas);
        tutorial.content = Child(tutorial.gameObject, "content");
        tutorial.paginationObject = (RectTransform)Child(tutorial.content, "Pagination").transform;
        tutorial.paginationSpeed = 500;
        tutorial.screens = new List<GameObject>();
        tutorial.paginationList = new List<GameObject>();
        for (int i = 1; i <= 5; i++)
        {
            tutorial.screens.Add(Label(tutorial.content, "Screen" + i, "Tutorial page " + i + " of 5").gameObject);
            // The next pages wait on the left, where ShowNext slides them in from.
            if (i > 1) tutorial.screens[i - 1].transform.localPosition = new Vector3(-Screen.width, 0, 0);
            Toggle dot = Add<Toggle>(tutorial.paginationObject.gameObject, "Dot" + i);
            dot.isOn = i == 1;
            tutorial.paginationList.Add(dot.gameObject);
        }
        tutorial.doneButton = Add<Button>(tutorial.content, "Done");
        Label(tutorial.doneButton.gameObject, "Text", "Done");
        tutorial.content.SetActive(false);
    }

    // ---- 04 Menu ----
    static partial void MenuOnboarding(GameObject canvas)
    {
        // Announcements and ads: pages made from the onboarding prefab, with dots and Next/Prev/Exit.
        PopupUI board = Popup<PopupUI>(canvas, "OnboardingManagerUGUI");
        OnboardManagerUGUI manager = board.gameObject.AddComponent<OnboardManagerUGUI>();
        manager.content = board.content.gameObject;
        OnboardScreenUGUI page = Add<OnboardScreenUGUI>(canvas, "OnboardScreen");
        page.manager = manager;
        Engine.Fill(page);
        manager.onboardScreen = Engine.MakePrefab(page.gameObject);
        manager.dot = Engine.MakePrefab(Child(canvas, "Dot", typeof(Toggle)));
        Engine.Fill(manager);
        foreach (GameObject part in new[] { manager.father, manager.paginationObject.gameObject, manager.prevIcon, manager.nextIcon, manager.exitIcon })
            part.transform.SetParent(board.content, false);
        Pressing(manager.prevIcon, "Prev", manager.ShowPrev);
        Pressing(manager.nextIcon, "Next", manager.ShowNext);
        Pressing(manager.exitIcon, "Exit", manager.OnExitButtonClicked);
        Add<OnboardCheckerUGUI>(canvas).onboardingManagerUGUI = manager;

        // Refer a friend: the menu's invite button opens the popup, whose Send button shares the referral link.
        ReferralSendPopup send = Popup<ReferralSendPopup>(canvas);
        send.referralTitle.text = "Invite your friends";
        send.referralDiscription.text = "Send your friends a link to Kammelna and get rewarded when they join.";
        Pressing(Child(send.content.gameObject, "Later"), "Later", send.CancelSendingReferral);
        Pressing(Child(canvas, "InviteFriendsButton"), "Invite friends", send.SlideFromBottom);
        Pressing(send.confirmationButton.gameObject, "Send", send.StartReferralLinkProcess);

        ReferralSeccessPopup success = Popup<ReferralSeccessPopup>(canvas);
        Pressing(Child(success.content.gameObject, "Redeem"), "Redeem", success.RedeemReferral);

        // Rate the app: Rater asks through the confirmation popup, whose Yes leads to the store rating popup.
        Rater rater = Add<Rater>(canvas);
        rater.numberOfwinsNeededToRate = 3;
        rater.numberOfHoursNeededToRate = 2;
        StoreRatingPopup rating = Popup<StoreRatingPopup>(canvas);
        RateUSConfirmationPopup confirm = rater.confirmationPopup = Popup<RateUSConfirmationPopup>(canvas, null, p => p.ratingPopup = rating);
        rating.firstBlocker = confirm.blocker;
        Label(confirm.content.gameObject, "Question", "Do you enjoy Kammelna?");
        Label(confirm.YesButton.gameObject, "Text", "Yes");
        Label(confirm.NoButton.gameObject, "Text", "No");
        Label(rating.content.gameObject, "Question", "Would you rate us on the store?");
        Label(rating.YesButton.gameObject, "Text", "Rate now");
        Label(rating.AskMeLaterButton.gameObject, "Text", "Ask me later");
        foreach (PopupUI popup in new PopupUI[] { board, send, success, confirm, rating })
            popup.blocker.gameObject.AddComponent<Image>();
    }
}
