/*
 * Holds inspector-set text references and message strings for a mission-select card warning.
 */
using UnityEngine;

public class MissionSelectDialog : MonoBehaviour
{
	public BriteviaText cardWarningText;

	public BriteviaWidget_ColorCycler cardWarningCycler;

	public string gearScoreOkMessage;

	public string gearScoreWarningMessage;

	public string cardCount60Message;

	public string cardCount64Message;
}
