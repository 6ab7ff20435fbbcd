/*
 * Holds the tuning of a collectible power-up and maps power-up names to the Type enum.
 */
using UnityEngine;

[AddComponentMenu("Game Data/Power Up")]
public class PowerUpData : CollectibleData
{
	[HideInInspector] public AssetLink startEffect;
	[HideInInspector] public AssetLink displayEffect;
	[HideInInspector] public AssetLink dyingEffect;
	public Type type;	
	public float[] durationForLevel;
	public float value = 4;
	public float dyingTime = 5.0f;
	public float vacuumDistance = 10.0f;
    public float lifeTime = 6;
	
	public enum Type
	{
		Invulnerability,
		DamageX,
        NoSleepForTheWicked,
		
		/// <summary>
		/// Num counts the real types and doubles as the no-type result of NameToType.
		/// </summary>
		Num,
	}
	
	public static string[] Type_Names = System.Enum.GetNames( typeof( Type ) );
	public static Type[] Type_Values = (Type[])System.Enum.GetValues( typeof( Type ) );

	/// <summary>
	/// Matches names exactly and case-sensitively: "DamageX" gives DamageX, while "damagex", null
	/// or an empty string give Num.
	/// </summary>
	public static Type NameToType( string name )
	{
		if ( string.IsNullOrEmpty( name ) )
			return Type.Num;
			
		var index = System.Array.IndexOf( Type_Names , name );
		if ( index < 0 || index >= Type_Values.Length )
			return Type.Num;
			
		return Type_Values[ index ];
	}
}
