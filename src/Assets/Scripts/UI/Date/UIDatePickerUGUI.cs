/*
 * A day-and-month picker that writes the chosen date of the current year as dd/MM/yyyy into date
 * and the field. A selection on either picker recomputes the date, and about 0.1 s after Start
 * both pickers glide to today.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIDatePickerUGUI : MonoBehaviour
{
    public Button CloseButton;

    public UIPickerDays pickerDays;

    public TextMeshProUGUI field;

    /// <summary>
    /// The date format is DD/MM/YYYY
    /// </summary>
    public string date;

    void Start()
    {
        SetDate();

        CloseButton.onClick.AddListener(OnClose);

        pickerDays.monthsPicker.OnSelect += SetDate;
        pickerDays.daysPicker.OnSelect += SetDate;
        // Now is invoked by name, so renaming that method breaks this call silently.
        Invoke("Now", 0.1f);
    }

    void SetDate()
    {
        int month = pickerDays.monthsPicker.currentSelectionIndex + 1;
        // A day beyond the month's length is clamped, so day 31 in April gives 30. The month index
        // must lie in 0..11, or DaysInMonth throws.
        int day = Math.Min(pickerDays.daysPicker.currentSelectionIndex + 1, DateTime.DaysInMonth(DateTime.Now.Year, month));

        date = new DateTime(DateTime.Now.Year, month, day).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

        field.text = date;
    }

    public void Now()
    {
        pickerDays.monthsPicker.LerpToItemWithIndex(DateTime.Now.Month - 1);
        pickerDays.daysPicker.LerpToItemWithIndex(DateTime.Now.Day - 1);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnClose()
    {
        SetDate();
        Hide();
    }
}
