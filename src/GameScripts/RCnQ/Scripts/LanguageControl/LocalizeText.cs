/*
 * Translates a Text component when it starts, treating its current content as a lookup key. When
 * the language is "AR", the result is passed through ArabicFixer before it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;

public class LocalizeText : MonoBehaviour
{
	private Text textField;
	private InputField inputField;
	
	void Start () 
	{
		textField = GetComponent<Text>();
		if(textField != null)
		{
			LocalizeText.SetTranslatedTextConstant(textField);
		}
	}

	public static void SetTranslatedText(Text text)
	{
		// Reshapes the text already shown without looking it up, unlike SetTranslatedTextConstant.
		SetTranslatedText(text, text.text);
	}

	public static void SetTranslatedText(Text text, string textConstant)
	{
		if(LocalizationText.GetLanguage() == "AR")
		{
			text.text = ArabicFixer.Fix(textConstant,false, true);
		}
		else
		{
			text.text = textConstant;
		}
	}

	public static void SetTranslatedTextConstant(Text text)
	{
		SetTranslatedText(text, LocalizationText.GetText(text.text));
	}
}
