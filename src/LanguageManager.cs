/*
 * Looks up the game's display strings by key. The strings of each language live in one JSON
 * object (key -> string) under Resources/Language/<ISO code>; keys missing from the current
 * language fall back to English, and a key with no string at all shows the key itself. Get formats
 * the string with any arguments the caller passes ({0}, {1}...).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LanguageManager {

	public enum ISOLanguage {
		EN,
		DE,
		ES,
		PT,
		FR
	}

	private const string kResourceFolder = "Language/";

	private static LanguageManager sInstance;

	private readonly Dictionary<string, string> _english;
	private Dictionary<string, string> _strings;

	public static ISOLanguage CurrentLanguage { get; private set; } = ISOLanguage.EN;

	public static LanguageManager instance {
		get {
			if (sInstance == null) {
				sInstance = new LanguageManager();
			}
			return sInstance;
		}
	}

	private LanguageManager() {
		_english = Load(ISOLanguage.EN);
		_strings = CurrentLanguage == ISOLanguage.EN ? _english : Load(CurrentLanguage);
	}

	/// <summary>
	/// Takes an ISO code such as "en", "DE" or "pt_BR" (the region is ignored); an unknown or empty
	/// code leaves the language as it is.
	/// </summary>
	public static void SetLanguage(string iso) {
		ISOLanguage lang;
		if (string.IsNullOrEmpty(iso) || !Enum.TryParse(iso.Trim().Split('-', '_')[0], true, out lang) || !Enum.IsDefined(typeof(ISOLanguage), lang)) {
			return;
		}
		CurrentLanguage = lang;
		if (sInstance != null) {
			sInstance._strings = lang == ISOLanguage.EN ? sInstance._english : Load(lang);
		}
	}

	public static ISOLanguage ISOCodeFromSystemLanguage(SystemLanguage language) {
		switch (language) {
			case SystemLanguage.German: return ISOLanguage.DE;
			case SystemLanguage.Spanish: return ISOLanguage.ES;
			case SystemLanguage.Portuguese: return ISOLanguage.PT;
			case SystemLanguage.French: return ISOLanguage.FR;
			default: return ISOLanguage.EN;
		}
	}

	public static string Get(string key) {
		return instance.GetValue(key);
	}

	public static string Get(string key, params object[] args) {
		return instance.GetValue(key, args);
	}

	public string GetValue(string key, params object[] args) {
		string value;
		if (!TryGetValue(key, out value)) {
			return key ?? string.Empty;
		}
		if (args == null || args.Length == 0) {
			return value;
		}
		try {
			return string.Format(value, args);
		}
		catch (FormatException) {
			return value;
		}
	}

	public bool TryGetValue(string key, out string value) {
		value = null;
		if (string.IsNullOrEmpty(key)) {
			return false;
		}
		return (_strings != null && _strings.TryGetValue(key, out value)) || _english.TryGetValue(key, out value);
	}

	private static Dictionary<string, string> Load(ISOLanguage lang) {
		var asset = Resources.Load(kResourceFolder + lang.ToString()) as TextAsset;
		if (asset == null || string.IsNullOrEmpty(asset.text)) {
			if (lang != ISOLanguage.EN) {
				Debug.LogWarning("LanguageManager: no strings for " + lang);
			}
			return new Dictionary<string, string>();
		}
		return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(asset.text);
	}
}
