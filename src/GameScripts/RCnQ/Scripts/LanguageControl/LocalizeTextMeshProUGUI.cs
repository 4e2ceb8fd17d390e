using ArabicSupport;
using TMPro;

// The TextMeshPro counterpart of LocalizeText: sets a label from a language constant, or from final text, with the Arabic fix.
public static class LocalizeTextMeshProUGUI
{
	public static void SetTranslatedText(this TextMeshProUGUI label, string text)
	{
		if (LocalizationText.GetLanguage() == "AR")
		{
			label.text = ArabicFixer.Fix(text, false, true);
		}
		else
		{
			label.text = text;
		}
	}

	public static void SetTranslatedTextConstant(this TextMeshProUGUI label, string textConstant)
	{
		SetTranslatedText(label, LocalizationText.GetText(textConstant));
	}
}
