/*
 * Plays an animation on each target when the trigger fires: the named clip if one is set,
 * otherwise the default clip if that option is on. On enter, it can also fire another trigger
 * after a clip-length wait.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Triggers/Play Anim")]
public class TriggerPlayAnim : TriggerBase
{
	public bool						playDefaultAnimOnEnter = true;
	public bool						playDefaultAnimOnExit;
	
	public string					animToPlayOnEnter;
	public string					animToPlayOnExit;
	
	public bool						pickRandomAnim;
	
	public GameObject				triggerOnEnterAnimDone;
	
	// General ------------------------------
	
	#region General
	
	public override void Trigger(GameObject gob)
	{
		// A null name is not equal to empty, so it takes this branch and passes null, which
		// PlayAnim plays as the default clip regardless of playDefaultAnimOnEnter.
		if(animToPlayOnEnter != string.Empty)
		{
			PlayAnim(gob, animToPlayOnEnter);
		}
		else if(playDefaultAnimOnEnter)
		{
			PlayAnim(gob, null);
		}

		if(triggerOnEnterAnimDone != null)
		{
			// Runs for every target, even when no animation was played.
			StartCoroutine(DoTriggerOnEnterAnimDone(gob));
		}
	}
	
	public override void UnTrigger(GameObject gob)
	{
		if(animToPlayOnExit != string.Empty)
		{
			PlayAnim(gob, animToPlayOnExit);
		}
		else if(playDefaultAnimOnExit)
		{
			PlayAnim(gob, null);
		}
	}
	
	private void PlayAnim(GameObject gob, string anim)
	{
		Animation	animation = gob.animation;
		
		if(!animation)
			return;

		if(anim != null)
		{
			// Adds a random index suffix. For example, Hit on an object with 3 clips becomes Hit0,
			// Hit1 or Hit2, because the integer Random.Range excludes its max.
			if(pickRandomAnim)
				anim += Random.Range(0, animation.GetClipCount()).ToString();

			animation.Play(anim);
		}
		else
		{
			animation.Play();
		}
	}
	
	private IEnumerator DoTriggerOnEnterAnimDone(GameObject gob)
	{
		Animation animation = gob.animation;
		
		if(!animation)
			yield break;

		// Waits for the length of the default clip, even if a named clip was played.
		yield return new WaitForSeconds(animation.clip.length);

		// Forwards an enter with no collider to the TriggerBase on triggerOnEnterAnimDone, if it
		// has one.
		TriggerBase triggerBase = triggerOnEnterAnimDone.GetComponent<TriggerBase>();
		if(triggerBase != null)
		{
			triggerBase.OnTriggerEnter(null);
		}			
	}
	
	#endregion
}
