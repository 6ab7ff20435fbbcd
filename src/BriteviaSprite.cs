using UnityEngine;

/// <summary>
/// A textured rectangle of Size.
/// </summary>
public class BriteviaSprite : BriteviaWidget
{
}
