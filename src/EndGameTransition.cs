/*
 * Loads the start menu through GameManagerScript when OnContinue is called.
 */
using UnityEngine;

public class EndGameTransition : MonoBehaviour
{
	public void OnContinue()
	{
		GameManagerScript.get().LoadToStartMenu();
	}
}
