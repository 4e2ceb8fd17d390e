/*
 * A 12-hour time picker built from three UIPickers for hour, minute and AM/PM. Any picker's
 * OnSelect rebuilds the time string and writes it to the field. The close button rebuilds it once
 * more, passes it to OnSelect subscribers and hides the picker, which clears them.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITimePickerUGUI : MonoBehaviour
{
    public delegate void OnSelectDelegate(string time);
    public event OnSelectDelegate OnSelect;

    public Button CloseButton;

    public UIPicker hoursPicker;
    public UIPicker minutesPicker;
    public UIPicker ampmPicker;

    public TextMeshProUGUI field;

    /// <summary>
    /// The time format is HH:MM
    /// </summary>
    public string time;

    string[] ampm;

    void Start()
    {
        ampm = new string[ampmPicker.items.Length];
        for (int i = 0; i < ampmPicker.items.Length; i++)
        {
            // The unlocalized texts are kept for the time string; only the displayed items are
            // localized.
            ampm[i] = ampmPicker.items[i].GetComponent<TextMeshProUGUI>().text;
            ampmPicker.items[i].GetComponent<TextMeshProUGUI>().text = ampm[i].Localize();
        }

        SetDate();

        CloseButton.onClick.AddListener(OnClose);

	    hoursPicker.OnSelect += SetDate;
        minutesPicker.OnSelect += SetDate;
        ampmPicker.OnSelect += SetDate;
        // Delayed so the pickers' own Start has set the item spacing that LerpToItemWithIndex
        // multiplies by.
        Invoke("Now", 0.1f);
    }

    void SetDate()
    {
        //Zeroing hour
        string hour = (hoursPicker.currentSelectionIndex + 1) + "";
        // Hour index 0 stands for 01 and index 11 for 12. Indices 8, 5 and 1 give "09:05 " plus
        // the second AM/PM text.
        if (hoursPicker.currentSelectionIndex + 1 < 10)
            hour = "0" + hour;

        //Zeroing minute
        string minute = (minutesPicker.currentSelectionIndex) + "";
        if (minutesPicker.currentSelectionIndex < 10)
        {
            minute = "0" + minute;
        }

        time = hour + ":" + minute + " " + ampm[ampmPicker.currentSelectionIndex];

        FillTime(time);
    }

    private void FillTime(string time)
    {
        field.text = time;
    }

    public void Now()
    {
        int minute = DateTime.Now.Minute;
        int hour = DateTime.Now.Hour;
        // Hours 13 to 23 become 1 to 11 and 12 stays 12, all with AM/PM index 1, while 0 becomes
        // 12. Before noon the AM/PM picker is left where it is.
        if (hour >= 12)
        {
            if (hour > 12)
                hour = hour - 12;
            ampmPicker.LerpToItemWithIndex(1);
        }
        if (hour == 0)
            hour = 12;

        minutesPicker.LerpToItemWithIndex(minute);
        hoursPicker.LerpToItemWithIndex(hour - 1);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        // Be careful when doing this as you will have to resubscribe 
        // to the events you need when opening again, otherwise,
        // the datepicker will appear but you will still get your 
        // old result when closing it.  
        OnSelect = null;
    }


    private void CallOnSelect()
    {
        if(OnSelect != null)
            OnSelect(time);
    }

    private void OnClose()
    {
        SetDate();
        CallOnSelect();
        Hide();
    }
}
