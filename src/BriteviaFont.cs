using UnityEngine;

/// <summary>
/// Metrics of a bitmap font, as BriteviaSettings.FindFont returns it. Every glyph has the same
/// advance, glyphWidth pixels at a glyph scale of 1, plus the text's kerning offset.
/// </summary>
public class BriteviaFont
{
	private float glyphWidth;

	public BriteviaFont(float glyphWidth)
	{
		this.glyphWidth = glyphWidth;
	}

	/// <summary>
	/// Where text must be cut to fit maxWidth pixels: the text's length when it fits, else the
	/// index of the last space whose preceding characters fit (the caller drops that space), else
	/// -1 when no space allows a cut.
	/// </summary>
	public int StringCutOffIndex(string text, int kerningOffset, float glyphScale, int maxWidth)
	{
		if (string.IsNullOrEmpty(text))
		{
			return 0;
		}

		float advance = (glyphWidth + kerningOffset) * glyphScale;
		if (advance <= 0.0f || text.Length * advance <= maxWidth)
		{
			return text.Length;
		}

		// Characters [0, fit) fit on the line; a space at index fit may still end it.
		int fit = Mathf.Min(text.Length - 1, (int)(maxWidth / advance));
		for (int i = fit; i > 0; --i)
		{
			if (text[i] == ' ')
			{
				return i;
			}
		}
		return -1;
	}
}
