/*
 * Fills a TextMeshPro label with the localized "Beta" word, the bundle version and the localized
 * "Version:" label, in that order. The two words go through ArabicFixer, and ExecuteInEditMode
 * lets the label fill in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VersionUGUI : MonoBehaviour {

	private TMPro.TextMeshProUGUI text;

	private void Start ()
	{
		text = GetComponent<TMPro.TextMeshProUGUI>();

		string version = CurrentBundleVersion.version;

        string beta = ArabicSupport.ArabicFixer.Fix(LocalizationText.GetText("Beta"));
        string versionString = ArabicSupport.ArabicFixer.Fix(LocalizationText.GetText("Version:"));
        text.text = beta +" "+version + " " + versionString;

	}
}
