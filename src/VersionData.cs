/*
 * Version numbers that UpdateDialog requires to match the running app.
 */
using UnityEngine;

public class VersionData : MonoBehaviour
{
	public int Major;
	public int Minor;
	public int Revision;
}
