using System;
using UnityEngine;

/// <summary>
/// A string table key set in data (prefabs, tunables). Reading it as a string looks the key up
/// through BriteviaCore.FindString, so it follows the current locale; an unknown key reads as
/// itself.
/// </summary>
[Serializable]
public class LocalizedString
{
	[SerializeField]
	private string key;

	public LocalizedString()
	{
	}

	/// <summary>
	/// The key itself, for code that localizes later (e.g. a BriteviaText with Localize on).
	/// </summary>
	public string Key
	{
		get { return key; }
	}

	public static implicit operator string(LocalizedString localized)
	{
		// A missing LocalizedString reads as null, like a missing string field would.
		if (localized == null)
		{
			return null;
		}
		return BriteviaCore.FindString(localized.key);
	}
}
