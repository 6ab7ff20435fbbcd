using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings of the GUI kit: the locale that strings are looked up in, and the fonts.
/// </summary>
public static class BriteviaSettings
{
	/// <summary>
	/// Environment variable that picks the locale (e.g. "enUS"); English when it is not set.
	/// </summary>
	private const string LocaleVariable = "BRITEVIA_LOCALE";

	private const string DefaultLocale = "enUS";

	/// <summary>
	/// Glyph advance, in pixels at glyph scale 1, of every font.
	/// </summary>
	private const float GlyphWidth = 16.0f;

	public static string CurrentLocale = ReadLocale();

	private static Dictionary<string, BriteviaFont> fonts = new Dictionary<string, BriteviaFont>();

	/// <summary>
	/// The font of that name, or null for no name.
	/// </summary>
	public static BriteviaFont FindFont(string fontName)
	{
		if (string.IsNullOrEmpty(fontName))
		{
			return null;
		}

		BriteviaFont font;
		if (!fonts.TryGetValue(fontName, out font))
		{
			font = new BriteviaFont(GlyphWidth);
			fonts.Add(fontName, font);
		}
		return font;
	}

	private static string ReadLocale()
	{
		string locale = Environment.GetEnvironmentVariable(LocaleVariable);
		return string.IsNullOrEmpty(locale) ? DefaultLocale : locale;
	}
}
