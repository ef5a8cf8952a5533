/*
 * Fills the attached popup list with the known localization languages, selects the current one,
 * and writes each later choice back as the active language.
 */
using UnityEngine;

/// <summary>
/// Simple component listing the languages the app has been localized to.
/// </summary>

[RequireComponent(typeof(UIPopupList))]
[AddComponentMenu("NGUI/Interaction/Language Selection")]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	void Start ()
	{
		mList = GetComponent<UIPopupList>();

		if (Localization.knownLanguages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.knownLanguages.Length; i < imax; ++i)
			{
				mList.items.Add(Localization.knownLanguages[i]);
			}

			// Assigned after the items are filled, so the current language is already one of the
			// entries.
			mList.value = Localization.language;
		}
		EventDelegate.Add(mList.onChange, OnChange);
	}

	void OnChange ()
	{
		Localization.language = UIPopupList.current.value;
	}
}
