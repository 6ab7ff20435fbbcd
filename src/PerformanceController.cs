/*
 * Decides whether the current device matches a configured profile. Subclasses call IsProfile,
 * which is true when any one of the performance, memory or screen settings matches.
 */
using UnityEngine;

public class PerformanceController : MonoBehaviour {

	public bool andHigher;
	public bool andLower = true;

	public GenUtil.EPerformanceType performanceType = GenUtil.EPerformanceType.NORMAL;
	public GenUtil.EMemoryType memoryType;
	public GenUtil.EGenericType screenType;

	private bool IsType(int intType, int intTargetType)
	{
		// A value matches its target if equal, if lower while andLower is set (the default), or if
		// higher while andHigher is set. For example, device 1 against target 2 matches only
		// through andLower.
		return intType == intTargetType || (intType < intTargetType && andLower) || (intType > intTargetType && andHigher);
	}

	private bool IsPerformanceType()
	{
		// A setting of NONE turns this check off rather than matching.
		return performanceType != GenUtil.EPerformanceType.NONE && IsType((int)GenUtil.GetPerformanceType(), (int)performanceType);
	}

	private bool IsMemoryType()
	{
		return memoryType != GenUtil.EMemoryType.NONE && IsType((int)GenUtil.GetMemoryType(), (int)memoryType);
	}

	private bool IsScreenType()
	{
		return screenType != GenUtil.EGenericType.NONE && IsType((int)GenUtil.GetGenericSystemType(), (int)screenType);
	}

	protected bool IsProfile()
	{
		return IsPerformanceType() || IsMemoryType() || IsScreenType();
	}

}
