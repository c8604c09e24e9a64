/*
 * Picks a table from the device language when the object wakes, parses it into a dictionary, and
 * answers lookups. A missing key comes back as itself, and GetLocalizedValueReplace swaps a token
 * in the looked-up value.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton kept across scenes. Holds the string table of the device's language, read from
/// Resources/Localization/&lt;code&gt;, one "key=value" line an entry; English where none ships.
/// </summary>
public class LocalizationManager : MonoBehaviour {
	public static LocalizationManager instance;

	Dictionary<string, string> localizedText = new Dictionary<string, string>();
	string currentLanguage = "en";

	void Awake(){
		// A second copy, such as one built when the scene loads again, destroys itself so that the
		// first table stays.
		if(instance == null){
			instance = this;
			DontDestroyOnLoad(gameObject);
			Load();
		}else{
			Destroy(gameObject);
		}
	}

	void Load(){
		// Any language not listed keeps "en".
		switch(Application.systemLanguage){
			case SystemLanguage.Russian:
				currentLanguage = "ru";
				break;
			case SystemLanguage.Japanese:
				currentLanguage = "jap";
				break;
			case SystemLanguage.ChineseSimplified:
				currentLanguage = "ch-s";
				break;
			case SystemLanguage.ChineseTraditional:
				currentLanguage = "ch-t";
				break;
		}

		TextAsset table = Resources.Load<TextAsset>("Localization/" + currentLanguage);
		if(table == null){
			currentLanguage = "en";
			table = Resources.Load<TextAsset>("Localization/en");
		}

		// A line like "retry=Try again" gives key "retry". The split is at the first '=', so
		// values may hold '='. A line with no '=', or one that starts with '=', is skipped. A
		// trailing '\r' from CRLF files is dropped, and a repeated key keeps its last value.
		foreach(string line in table.text.Split('\n')){
			int eq = line.IndexOf('=');
			if(eq > 0)
				localizedText[line.Substring(0, eq)] = line.Substring(eq + 1).TrimEnd('\r');
		}
	}

	public string GetCurrentLanguage(){
		return currentLanguage;
	}

	public string GetLocalizedValue(string key){
		string value;
		if(localizedText.TryGetValue(key, out value))
			return value;
		return key;
	}

	public string GetLocalizedValueReplace(string key, string token, string value){
		return GetLocalizedValue(key).Replace(token, value);
	}
}
