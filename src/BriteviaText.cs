using UnityEngine;

/// <summary>
/// A line or block of text in a bitmap font. Text is what was set; with Localize on it is a
/// string table key, and BriteviaCore.FindString(Text) is what shows.
/// </summary>
public class BriteviaText : BriteviaWidget
{
	public enum Alignment
	{
		Left,
		Center,
	}

	[SerializeField]
	private string text = string.Empty;

	[SerializeField]
	private bool localize = true;

	[SerializeField]
	private string fontName;

	[SerializeField]
	private float glyphScale = 1.0f;

	[SerializeField]
	private int kerningOffset;

	[SerializeField]
	private int leadingOffset;

	[SerializeField]
	private Alignment justification = Alignment.Left;

	[SerializeField]
	private AnchorType horizontalAnchor = AnchorType.None;

	[SerializeField]
	private AnchorType verticalAnchor = AnchorType.None;

	public string Text
	{
		get { return text; }
		set { text = value; }
	}

	/// <summary>
	/// Whether Text is a string table key.
	/// </summary>
	public bool Localize
	{
		get { return localize; }
		set { localize = value; }
	}

	public string FontName
	{
		get { return fontName; }
		set { fontName = value; }
	}

	public float GlyphScale
	{
		get { return glyphScale; }
		set { glyphScale = value; }
	}

	/// <summary>
	/// Extra pixels between glyphs.
	/// </summary>
	public int KerningOffset
	{
		get { return kerningOffset; }
		set { kerningOffset = value; }
	}

	/// <summary>
	/// Extra pixels between lines.
	/// </summary>
	public int LeadingOffset
	{
		get { return leadingOffset; }
		set { leadingOffset = value; }
	}

	/// <summary>
	/// How the lines are aligned within the text block.
	/// </summary>
	public Alignment Justification
	{
		get { return justification; }
		set { justification = value; }
	}

	public AnchorType HorizontalAnchor
	{
		get { return horizontalAnchor; }
		set { horizontalAnchor = value; }
	}

	public AnchorType VerticalAnchor
	{
		get { return verticalAnchor; }
		set { verticalAnchor = value; }
	}

	/// <summary>
	/// Sets the text and whether it is a string table key.
	/// </summary>
	public void SetLocText(string text, bool localized)
	{
		Localize = localized;
		Text = text;
	}

	/// <summary>
	/// Rebuilds the glyphs after the style was changed. Nothing is drawn here, and Text and the
	/// style are read as they are, so there is nothing to rebuild.
	/// </summary>
	public void Refresh()
	{
	}
}
