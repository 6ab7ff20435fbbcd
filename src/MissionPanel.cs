/*
 * Holds the icon, info text, new-marker anchor and mission data for one mission panel.
 */
using UnityEngine;

public class MissionPanel : MonoBehaviour
{
	public BriteviaSprite icon;

	public BriteviaText info;

	public GameObject newAnchor;

	public MissionData data;
}
