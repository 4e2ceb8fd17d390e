/*
 * Drives a slide-up panel of four project toggles and a badge on the button that opens it. Each
 * toggle cycles a count in the projects table, and the badge shows the total of all counts.
 * GetProjects turns the counts into a list of type names. Init creates the table from Start, and
 * again when UpdateProjectsButton disables the button, which also resets the counts and hides the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProjectButtons : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one reachable here.
    /// </summary>
    public static ProjectButtons Instance;
    public Button ProjectsButton;
    public TextMeshProUGUI projectsBadgeText;
    public Button buttonProjectSira;
    public TextMeshProUGUI labelCounterSira;
    public Button buttonProject50;
    public TextMeshProUGUI labelCounter50;
    public Button buttonProject100;
    public TextMeshProUGUI labelCounter100;
    public Button buttonProject400;
    public TextMeshProUGUI labelCounter400;

    /// <summary>
    /// Parent of projectsBadgeText; activating or deactivating it shows or hides the whole badge.
    /// </summary>
    private  GameObject projectsBadge; 
    bool isShown;

    private Hashtable projects;

    void Awake() {
        Instance = this;
        ProjectsButton.onClick.AddListener(ProjectsButton_OnClick);
        buttonProjectSira.onClick.AddListener( () => OnProjectButtonClick(buttonProjectSira));
        buttonProject50.onClick.AddListener( () => OnProjectButtonClick(buttonProject50));
        buttonProject100.onClick.AddListener( () => OnProjectButtonClick(buttonProject100));
        buttonProject400.onClick.AddListener( () => OnProjectButtonClick(buttonProject400));
        
        projectsBadge = projectsBadgeText.transform.parent.gameObject;
        projectsBadge.SetActive(false);
    }

    void ProjectsButton_OnClick() {
        if (IsShown()) {
            KUtil.TrackEvent("Game", "HidingProjects", string.Empty);
            Hide();
        }
        else {
            KUtil.TrackEvent("Game", "ShowingProjects", string.Empty);
            Show();
        }
    }

    public void UpdateProjectsButton(bool enabled) {
        if (enabled) {
            ProjectsButton.interactable = true;
        }
        else {
            ProjectsButton.interactable = false;
            projectsBadgeText.transform.parent.gameObject.SetActive(false);
            SetBadgeCounter(0);
            Init();
            Hide();
        }
    }

    void Start() {
        Init();
    }

    public void Show() {
        ShowProjects();
        // Slides to local y 43 over 0.5 s, with the third argument snapping to whole numbers; Hide
        // moves it back to -400.4.
        transform.DOLocalMoveY(43, 0.5f, true).SetEase(Ease.OutQuart);
        
        isShown = true;
    }

    void Hide() {
        transform.DOLocalMoveY(-400.4f, 0.5f, true).SetEase(Ease.InQuart);
        isShown = false;
    }

    public bool IsShown() {
        return isShown;
    }
    

    /// <summary>
    /// Repeats each type once per its count, e.g. sira 2 and 50 1 give "sira", "sira", "50".
    /// Hashtable order is not fixed, so neither is the list order.
    /// </summary>
    public List<string> GetProjects() {
        var result = new List<string>();

        foreach (DictionaryEntry project in projects) {
            var projectType = (string)project.Key;
            int numberOnProjects = (int)project.Value;

            for (int i = 0; i < numberOnProjects; i++) {
                result.Add(projectType);    
            }
        }
        
        return result;
    }
    

    void ShowProjects() {
        labelCounterSira.text = projects["sira"].ToString();
        labelCounter50.text = projects["50"].ToString();
        labelCounter100.text = projects["100"].ToString();
        labelCounter400.text = projects["400"].ToString();
    }

    /// <summary>
    /// Replaces the table with all four counts at zero and refreshes the labels; ShowProjects and
    /// GetProjects need this to have run first.
    /// </summary>
    private void Init()
    {
        projects = new Hashtable();
        projects.Add("sira", 0);
        projects.Add("50", 0);
        projects.Add("100", 0);
        projects.Add("400", 0);
        ShowProjects();
    }

    private void OnProjectButtonClick(Button button) {
        string projectType;
        if (button == buttonProjectSira) {
            projectType = "sira";
        }
        else if (button == buttonProject50) {
            projectType = "50";
        }
        else if (button == buttonProject100) {
            projectType = "100";
        }
        else if (button == buttonProject400) {
            projectType = "400";
        }
        else {
            throw new ArgumentException("incorrect button " + button);
        }
        
        KUtil.TrackEvent("Game", "Project" + projectType + "Clicked", string.Empty);

        int counter = (int)projects[projectType];

        // Counts cycle 0, 1, 2, 0 for most types, and 0, 1, 0 for "400".
        counter++;
        if (counter > 2)
            counter = 0;
        if (projectType == "400" && counter > 1)
            counter = 0;
        
        projects[projectType] = counter;

        SetBadgeCounter((int) projects["sira"] + (int) projects["50"] + (int) projects["100"] + (int) projects["400"]);
        
        ShowProjects();
    }

    void SetBadgeCounter(int counter) {
        projectsBadgeText.text = counter.ToString();
        if (counter > 0) {
            // From() tweens from scale 0 up to the current scale, which is why the hide path
            // resets the scale to one.
            projectsBadge.transform.DOScale(0f, 0.5f).From().SetEase(Ease.OutElastic);
            projectsBadge.SetActive(true);
        }
        else {
            projectsBadgeText.transform.parent.DOScale(0f, 0.25f).SetEase(Ease.InQuart).OnComplete(() => {
                projectsBadge.SetActive(false);
                projectsBadge.transform.localScale = Vector3.one;
            });
        }
    }
}
