using System;
using System.Collections.Generic;
using UnityEngine;

// Looks up the game's text by key. The strings of each language ship with the game as a plain table,
// the TextAsset "strings_<Language>" with one "key<TAB>text" line per string ("\n" in a text is a line break),
// which is read into a LocalizationTable. A key that the table lacks is shown as it is.
public class LocalizationManager : MonoBehaviour {
	public const string StaticInstanceName = "_localizationManager";
	public const string StringTableResourcePrefix = "strings_";
	public const string DefaultLanguage = "English";

	private static LocalizationManager _instance = null;

	private LocalizationTable _table;
	private Dictionary<string, string> _strings;

	public static LocalizationManager GetInstance() {
		if (_instance == null) {
			GameObject singleton = new GameObject(StaticInstanceName);
			DontDestroyOnLoad(singleton);
			_instance = singleton.AddComponent<LocalizationManager>();
		}
		return _instance;
	}

	private void Awake() {
		_instance = this;
		LoadStringTable(Platform.GetCurrentLanguage());
	}

	private void LoadStringTable(string language) {
		TextAsset asset = Resources.Load(StringTableResourcePrefix + language, typeof(TextAsset)) as TextAsset;
		if (asset == null && language != DefaultLanguage) {
			PDebug.LogWarning("No string table for " + language + ", using " + DefaultLanguage);
			asset = Resources.Load(StringTableResourcePrefix + DefaultLanguage, typeof(TextAsset)) as TextAsset;
		}

		_table = gameObject.AddComponent<LocalizationTable>();
		_table.strings = new List<StringEntry>();
		if (asset == null) {
			PDebug.LogError("No string table found");
		} else {
			HashSet<string> keys = new HashSet<string>();
			string[] lines = asset.text.Split('\n');
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i].TrimEnd('\r');
				int tab = line.IndexOf('\t');
				if (tab <= 0 || line.StartsWith("#")) {
					continue;
				}
				string key = line.Substring(0, tab);
				if (keys.Add(key)) {
					_table.strings.Add(new StringEntry(key, line.Substring(tab + 1).Replace("\\n", "\n")));
				}
			}
		}
		_strings = _table.GetStringDictionary();
	}

	public string GetLocalizedString(string key, Dictionary<string, string> replacements = null) {
		if (string.IsNullOrEmpty(key)) {
			return string.Empty;
		}

		string text;
		if (!_strings.TryGetValue(key, out text)) {
			PDebug.LogWarning("No localized string for " + key);
			text = key;
		}

		if (replacements != null) {
			foreach (KeyValuePair<string, string> replacement in replacements) {
				text = text.Replace(replacement.Key, replacement.Value);
			}
		}
		return text;
	}

	public string GetTimeString(TimeSpan time) {
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
	}

	public string GetTwoLetterLocale() {
		string locale = Platform.GetCurrentLocale();
		return string.IsNullOrEmpty(locale) || locale.Length < 2 ? "en" : locale.Substring(0, 2).ToLowerInvariant();
	}

	// The help and legal links hold a {0} for the player's language.
	public string FormatHelpLinkForLocale(string url) {
		return string.Format(url, GetTwoLetterLocale());
	}

	public string FormatTOSLinkForLocale(string url) {
		return string.Format(url, GetTwoLetterLocale());
	}
}
