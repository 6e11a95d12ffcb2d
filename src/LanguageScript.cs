using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The game's texts, looked up by key in Resources/languages (one column a language code).
/// </summary>
public class LanguageScript : MonoBehaviour
{
	private static LanguageScript instance;

	public string defaultLanguage = "en";
	private Dictionary<string, string> texts = new Dictionary<string, string>();

	public static LanguageScript Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("LanguageScript");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<LanguageScript>();
			}
			return instance;
		}
	}

	void Awake()
	{
		defaultLanguage = LanguageCode(Application.systemLanguage);
		string[] lines = ((TextAsset)Resources.Load("languages")).text.Split('\n');
		string[] languages = lines[0].Split('\t');
		int column = System.Array.IndexOf(languages, defaultLanguage);
		foreach (string line in lines)
		{
			string[] cells = line.Split('\t');
			if (cells.Length < 2) continue;
			// A text missing in this language falls back to English.
			texts[cells[0]] = column > 0 && column < cells.Length && cells[column] != "" ? cells[column] : cells[1];
		}
	}

	private static string LanguageCode(SystemLanguage language)
	{
		switch (language)
		{
			case SystemLanguage.Spanish: return "es";
			case SystemLanguage.French: return "fr";
			case SystemLanguage.Portuguese: return "pt";
			case SystemLanguage.Italian: return "it";
			case SystemLanguage.Dutch: return "nl";
			case SystemLanguage.German: return "de";
			default: return "en";
		}
	}

	/// <summary>
	/// An unknown key comes back as it is.
	/// </summary>
	public string getLanguage(string key)
	{
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}

	public string getLanguage(string key, SpriteText label)
	{
		return getLanguage(key);
	}
}
