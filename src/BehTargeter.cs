/*
 * Chooses a target for the owning character and records the pairing on both sides: the character's
 * Target and the chosen character's targeter. UpdateTarget<T> samples living characters of type T,
 * skipping many at random to spread the cost and to favour the current target or untargeted
 * characters. It then switches to the nearest sampled one after a random time gate. Leaving the
 * behavior clears the pairing.
 */
using UnityEngine;
using System.Collections.Generic;

public class BehTargeter : BehBase
{
	public BehTargeter()
	{
	}


	public override void OnExit(BehBase next)
	{
		base.OnExit(next);
		ClearTargetPairing();
	}


	protected void UpdateTarget<T>() where T : Character
	{
		// keep a persistent target around
		if (m_character.Target && m_character.Target != GameManagerScript.get().player && !(m_character.Target.GetComponent<Character>() is T))
		{
			// A current target that is neither the player nor a T is kept, so the search is
			// skipped.
			return;
		}

		Character closestCharacter = null;
		float closestDistSq = float.MaxValue;
		Vector3 position = m_character.transform.position;
		List<Character> characters = CharacterManagerScript.get().getCharacters();
		foreach(Character character in characters)
		{
			if (!character || character.IsDead())
				continue;

			if(character is T)
			{
				// only check some of them during any given update so it doesn't get real CPU heavy.
				if(closestCharacter != null && Random.Range(0, 2) != 0 && m_character.Target != character)
				{
					continue;
				}

				// Prefer sticking with our current pick, or pairing with something that wasn't targeted
				if (closestCharacter != null || m_character.Target != character)
				{
					// Characters already paired with a targeter are considered 1 time in 5, and
					// unpaired ones 1 time in 2.
					int prob = character.targeter != null ? 5 : 2;
					if (Random.Range(0, prob) != 0)
						continue;
				}

				float distSq = (character.transform.position - position).sqrMagnitude;
				if(distSq < closestDistSq)
				{
					closestCharacter = character;
					closestDistSq = distSq;
				}
			}
		}

		// A change needs at least one sampled candidate, plus more time since the last baton
		// update than a random 0 to 2 seconds.
		if(closestDistSq < float.MaxValue && Time.time - m_character.m_lastBatonUpdateTime > Random.value * 2.0f)
		{
			// The old target's back-reference is released before the new pairing is written.
			ClearTargetPairing();

			m_character.Target = closestCharacter.gameObject;
			closestCharacter.targeter = m_character;
		}
	}


	void ClearTargetPairing()
	{
		if (m_character.Target != null)
		{
			var currentOwner = m_character.Target.GetComponent<Character>();
			if (currentOwner != null && currentOwner.targeter == m_character)
				currentOwner.targeter = null;

			m_character.Target = null;
		}
	}
}
