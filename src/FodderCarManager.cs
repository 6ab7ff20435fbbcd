/*
 * Holds the car spawn settings as a scene singleton. Awake registers the instance that get()
 * returns, and OnDestroy clears it only if it is still the registered one. PickCar draws a
 * weighted random spawn entry.
 */
using System;
using UnityEngine;

public class FodderCarManager : MonoBehaviour
{
	public enum CarType
	{
		Bronco1,
		Bronco2,
		Med1,
		Med2,
		Pickup1,
		Pickup2,
		Small1,
		Small2,
	}

	[Serializable]
	public class CarSpawnInfo
	{
		public CarType type;
		public float percentage;
		public float maxSpeed = Mathf.Infinity;
	}

	public int maxNumber						= 10;
	public float maxSpeed						= 20.0f;
	public CarSpawnInfo[] infos					= new CarSpawnInfo[0];

	public bool enableCars						= false;
	
	private static FodderCarManager s_this		= null;

	public static FodderCarManager get()
	{
		return s_this;
	}

	/// <summary>
	/// Rolls a number over max(sum of percentages, 100) and subtracts each entry in order. With
	/// weights 30 and 20, a roll of 40 picks the second entry, while a roll of 70 returns null.
	/// </summary>
	public CarSpawnInfo PickCar()
	{
		float total = 0.0f;
		foreach ( CarSpawnInfo info in infos )
		{
			total += info.percentage;
		}

		float percent = UnityEngine.Random.Range( 0.0f, Mathf.Max( total, 100.0f ) );

		foreach ( CarSpawnInfo info in infos )
		{
			percent -= info.percentage;

			if ( percent <= 0.0f )
			{
				return info;
			}
		}

		return null;
	}

	private void Awake()
	{
		// A second instance only logs the error; it still replaces the registered one.
		if ( s_this != null )
		{
			Debug.LogError( "Fodder Car Manager already exists!" );
		}

		s_this = this;
	}

	private void OnDestroy()
	{
		if ( s_this == this )
		{
			s_this = null;
		}
	}
}
