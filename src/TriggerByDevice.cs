/*
 * At Start, fires its own targets once depending on whether the running system type appears in
 * deviceTypes. Its Trigger hook forwards an enter to any TriggerBase on the target, so triggers
 * can be chained.
 */
using UnityEngine;

[AddComponentMenu("Triggers/By Device")]
public class TriggerByDevice : TriggerBase
{
	public GenUtil.ESystemType[]	deviceTypes = new GenUtil.ESystemType[0];
	public bool						triggerIfDevice = true;
	public bool						triggerIfNotDevice;
	
	// Methods ------------------------------
	
	#region Methods
	
	private void Start()
	{
		if(deviceTypes != null)
		{
			GenUtil.ESystemType systemType =  GenUtil.GetSystemType();
		
			bool isDeviceType = false;
			foreach(GenUtil.ESystemType type in deviceTypes)
			{
				if(systemType == type)
				{
					isDeviceType = true;
					break;
				}
			}

			// triggerIfDevice fires on a match and triggerIfNotDevice fires on a miss. With both
			// false, nothing fires.
			if(triggerIfDevice && isDeviceType)
			{
				// Passes a null collider because no collision took place. Logging then prints
				// none.
				this.OnTriggerEnter(null);
			}
			else if(triggerIfNotDevice && !isDeviceType)
			{
				this.OnTriggerEnter(null);
			}
		}
	}
	
	public override void Trigger (GameObject gob)
	{
		TriggerBase triggerBase = gob.GetComponent<TriggerBase>();
		
		// Targets without a TriggerBase are skipped.
		if(!triggerBase)
		{
			return;
		}
		
		triggerBase.OnTriggerEnter(null);
	}
	
	#endregion
}
