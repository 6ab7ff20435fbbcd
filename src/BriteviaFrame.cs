using UnityEngine;

/// <summary>
/// A border drawn from a texture around the widget's Size; the texture's edges stretch along the
/// sides and its corners stay whole.
/// </summary>
public class BriteviaFrame : BriteviaWidget
{
}
