using System.Collections.Generic;
using LitJson;
using UnityEngine;

// The game's language constants, read from the language-constants file in Resources: key -> displayed text; a key it lacks shows as itself.
public static class LocalizationText
{
	private const string ConstantsFile = "LanguageConstants";

	/// <summary>
	/// texts is null until the first call, and after that Load returns at once, even when the file
	/// was missing.
	/// </summary>
	private static Dictionary<string, string> texts;
	private static string language = "EN";

	/// <summary>
	/// A null key comes back as null rather than throwing.
	/// </summary>
	public static string GetText(string key)
	{
		Load();
		string text;
		if (key != null && texts.TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}

	public static string GetLanguage()
	{
		Load();
		return language;
	}

	private static void Load()
	{
		if (texts != null)
		{
			return;
		}
		// texts is assigned before the file is read, so a missing file or a file without a "texts"
		// object leaves an empty table, and language stays EN unless the file sets it.
		texts = new Dictionary<string, string>();
		TextAsset file = Resources.Load<TextAsset>(ConstantsFile);
		if (file == null)
		{
			Debug.LogError("Language constants file '" + ConstantsFile + "' not found.");
			return;
		}
		JsonData data = JsonMapper.ToObject(file.text);
		language = JSONUtil.Get(data, "language", language);
		JsonData constants = JSONUtil.Get(data, "texts", (JsonData)null);
		if (constants == null || !constants.IsObject)
		{
			return;
		}
		foreach (string key in constants.Keys)
		{
			// Each value is read with its own key as the fallback.
			texts[key] = JSONUtil.Get(constants, key, key);
		}
	}
}
