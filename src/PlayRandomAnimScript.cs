using UnityEngine;

// will play an anim named AnimBaseName + [a random number between 0 and upper]

public class PlayRandomAnimScript : MonoBehaviour
{
	public string AnimBaseName;
	public bool FirstIndexIsOne = true;

	public void RecycledObjStart()
	{
		RecycledObjStart_alreadyCalled = true;
	
		Animation anim = gameObject.GetComponentInChildren<Animation>();
		
		// play the animation
		if (anim != null && anim.GetClipCount() > 0)
		{
            // The index is picked from 0..clipCount-1, or from 1..clipCount when FirstIndexIsOne.
            // Clip names must follow that numbering.
            int clipNum = Random.Range(0, anim.GetClipCount());
            if (FirstIndexIsOne)
                ++clipNum;
			anim.Play(AnimBaseName + clipNum.ToString());
		}
	}
	
	void Start ()
	{
		if (!RecycledObjStart_alreadyCalled)
		{
			RecycledObjStart();	
		}
	}
	
	bool RecycledObjStart_alreadyCalled = false;
}
