/*
 * Kills targets on enter, on exit, or both. A Character either takes huge damage or is destroyed
 * directly. A target with no Character but with a WaveManagerScript has its existing zombies
 * cleared instead.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Kill Characters")]
public class TriggerKillCharacters : TriggerBase
{
	// Tunable Fields -----------------------
	
	#region Tunable Fields
	public bool						killOnEnter = true;
	public bool						killOnExit;
	public bool						killNaturally;
	#endregion
	
	// General ------------------------------

	#region General method implementation
	
	public override void Trigger(GameObject gob)
	{
		if(!killOnEnter)
			return;

		KillCharacter(gob);
	}

	public override void UnTrigger(GameObject gob)
	{
		if(!killOnExit)
			return;
		
		KillCharacter(gob);
	}
	
	private void KillCharacter(GameObject gob)
	{
		Character	character = gob.GetComponent<Character>();
		if (character)
		{
			if(logTriggers)
				L.Log(" * " + this.gameObject.name + ": Trigger KillCharacters: " + gob);
			if (killNaturally)
			{
				// killNaturally goes through TakeDamage with a huge amount instead of calling
				// DestroyCharacter.
				character.TakeDamage (1000000f);
			}
			else
			{
				character.DestroyCharacter ();
			}
		}
		else
		{
			// Checked only when the target has no Character.
			WaveManagerScript manager = gob.GetComponent<WaveManagerScript>();
			if (manager)
			{
				manager.DestroyExistingZombies (false);
			}
		}
	}
	
	#endregion
}
