/*
 * Shows the time left until a given date as Arabic text shaped by ArabicFixer, and flashes an
 * image each time the date is set.
 */
using UnityEngine;
using TMPro;
using ArabicSupport;
using UnityEngine.UI;
using System;
using System.Globalization;

public class DateToText : MonoBehaviour 
{
    public TextMeshProUGUI text;
	public Image image;

	private DateTime date;

    private string Days { get{ return " أيام "; }}
    private string Hours { get{ return " ساعة "; }}
    private string Minutes { get{ return " دقيقة "; }}
    public void SetDate(string d)
    {
		// If parsing fails, date keeps its previous value (DateTime's default the first time), and
		// the text is still refreshed from that value.
		try
        {
            date = DateTime.ParseExact(d, "yyyy-MM-dd HH:mm:ss",CultureInfo.InvariantCulture);        
        }
        catch (Exception)
        {
            Debug.LogError("Wrong date format");
        }
		text.text = ArabicFixer.Fix(ConvertToString(), false, false);
		TransitionExtension.Flash(image, 1f);
    }

	public void SetDate(DateTime d)
	{
		date = d;
		text.text = ArabicFixer.Fix(ConvertToString(), false, false);
		TransitionExtension.Flash(image, 1f);
	}

    /// <summary>
    /// When at least a whole day is left, shows hours then days: 2 days 5 hours gives "5" + Hours +
    /// "2" + Days. Otherwise it shows minutes then hours. A past date gives negative parts and
    /// takes the minutes branch.
    /// </summary>
    public string ConvertToString()
    {
		TimeSpan time = date - DateTime.Now;
		if (time.Days > 0)
            return time.Hours +  Hours + time.Days + Days;
        return time.Minutes + Minutes + time.Hours + Hours ;


    }
}
