/*
 * Turns targets on or off when the trigger fires. It either switches whole objects with
 * SetActiveRecursively or works per component. In per-component mode, components that implement
 * TriggerInterface_Enable get OnTriggerEnable, other Behaviours have enabled set when
 * affectScripts is on, and MeshRenderers are set when affectRenderers is on.
 */
using UnityEngine;

[AddComponentMenu("Triggers/Enable")]
public class TriggerEnable : TriggerBase
{
	// Tunable Fields -----------------------
	
	#region Tunable Fields
	public bool						enableOnEnter = true;
	public bool						disableOnEnter;
	public bool						enableOnExit;
	public bool						disableOnExit;
	
	public bool						affectWholeGameObject;
	public bool						onlyAffectImmediateComponents = true;
	public bool						affectScripts = true;
	public bool						affectRenderers = true;
	
	#endregion
	
	// General ------------------------------
	
	#region General
	
	public override void Trigger(GameObject gob)
	{
		// Enable wins when both enableOnEnter and disableOnEnter are set. Disable alone passes
		// false.
		if(!enableOnEnter && !disableOnEnter)
			return;
		
		EnableComponents(gob, enableOnEnter ? true : false);
	}
	
	public override void UnTrigger(GameObject gob)
	{
		if(!enableOnExit && !disableOnExit)
			return;
		
		// Same rule on exit: enableOnExit wins over disableOnExit.
		EnableComponents(gob, enableOnExit ? true : false);
	}
	
	private void EnableComponents(GameObject gob, bool enable)
	{
		if(affectWholeGameObject)
		{
			gob.SetActiveRecursively(enable);
		}
		else
		{
			Component[]				components;
			
			// Immediate components are those on gob itself. Otherwise the search also covers gob's
			// active children.
			if(onlyAffectImmediateComponents)
				components = gob.GetComponents<Component>();
			else
				components = gob.GetComponentsInChildren<Component>();
			
			foreach (Component component in components)
			{
				TriggerInterface_Enable	trigEnable = component as TriggerInterface_Enable;

				// A component that implements the interface is handled only through
				// OnTriggerEnable, even if it is also a Behaviour.
				if (trigEnable != null)
				{
					trigEnable.OnTriggerEnable(enable);
				}
				else
				{
					if(affectScripts)
					{
						Behaviour script = component as Behaviour;
						
						if(script)
						{
							if(logTriggers)
								L.Log(" * "+this.gameObject.name+": Trigger Enable: "+gob+" enable:"+enable);
							script.enabled = enable;
							// Once a Behaviour is handled, the renderer check for that component
							// is skipped.
							continue;
						}
					}

					if(affectRenderers)
					{
						MeshRenderer renderer = component as MeshRenderer;
						
						if(renderer)
						{
							if(logTriggers)
								L.Log(" * "+this.gameObject.name+": Trigger Enable: "+gob+" enable:"+enable);
							renderer.enabled = enable;
						}
					}
				}
			}
		}
	}
	
	#endregion
}
