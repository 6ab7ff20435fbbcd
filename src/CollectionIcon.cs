/*
 * Holds two sprite references for a collection icon: a regular one and a "new" marker.
 */
using UnityEngine;

public class CollectionIcon : MonoBehaviour
{
    public BriteviaSprite icon;
    public BriteviaSprite newIcon;
}
