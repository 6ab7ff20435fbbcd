using UnityEngine;

/// <summary>
/// A textured rectangle of Size. uvRect is the part of the texture that it shows (0..1).
/// </summary>
public class BriteviaSprite : BriteviaWidget
{
	[SerializeField]
	protected Rect uvRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
}
