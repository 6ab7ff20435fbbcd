using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The kit's hidden object: it lives across level loads and hands the cursors to the widgets
/// (BriteviaCore) every frame. The first widget or GUI camera creates it; GuaranteeInstance makes
/// sure it exists.
/// </summary>
public class BriteviaScreenManager : MonoBehaviour
{
	private static BriteviaScreenManager instance = null;

	public static void GuaranteeInstance()
	{
		if (instance != null)
		{
			return;
		}

		// A new hidden object starts from a clean slate (the old one went with everything else).
		BriteviaCore.ResetInput();
		GameObject go = new GameObject("BriteviaScreenManager");
		DontDestroyOnLoad(go);
		instance = go.AddComponent<BriteviaScreenManager>();
	}

	/// <summary>
	/// The widget that cursor id at screenPos touches: the interactive widget nearest the GUI
	/// camera there (an input blocker when one is in front), or null when there is none or input
	/// is locked.
	/// </summary>
	public static BriteviaWidget GetTouchedComponent(int id, Vector2 screenPos)
	{
		if (BriteviaCore.InputLocked)
		{
			return null;
		}

		List<BriteviaWidget> chain = BriteviaCore.HitChain(screenPos);
		return chain.Count > 0 ? chain[0] : null;
	}

	private void Update()
	{
		BriteviaCore.UpdateInput();
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
