// Stand-in for NGUI's Localization: the languages named by the header row of the shipped Localization.csv, and the chosen one.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	static string[] mLanguages;
	static string mLanguage;

	// Columns after the key column of the CSV's first row; null when the game ships no table.
	public static string[] knownLanguages
	{
		get
		{
			if (mLanguages == null)
			{
				TextAsset asset = Resources.Load("Localization") as TextAsset;
				if (asset == null) return null;
				string header = asset.text.TrimStart('\uFEFF').Split('\n')[0].TrimEnd('\r');
				List<string> names = new List<string>(header.Split(','));
				names.RemoveAt(0);
				mLanguages = names.ToArray();
			}
			return mLanguages;
		}
	}

	// The chosen language (kept in PlayerPrefs "Language"), the table's first one by default.
	public static string language
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage))
			{
				string[] known = knownLanguages;
				mLanguage = PlayerPrefs.GetString("Language", known != null && known.Length > 0 ? known[0] : "");
			}
			return mLanguage;
		}
		set
		{
			if (mLanguage == value) return;
			string[] known = knownLanguages;
			if (known != null && System.Array.IndexOf(known, value) < 0) return;
			mLanguage = value;
			PlayerPrefs.SetString("Language", value);
		}
	}
}
