/// <summary>
/// Implemented by components that handle a TriggerEnable toggle themselves. TriggerEnable calls
/// OnTriggerEnable instead of enabling or disabling the component directly.
/// </summary>
public interface TriggerInterface_Enable
{
	void OnTriggerEnable(bool enable);
}
