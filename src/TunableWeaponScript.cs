using UnityEngine;

/// <summary>
/// Base of the weapon scripts whose stats are tuned per item: once WeaponManagerScript has set
/// itemData and equippedItem, OnPostInstantiate fills the weapon's data from the item's Tunables at
/// the equipped card's level. T is the weapon script itself.
/// </summary>
public class TunableWeaponScript<T> : WeaponBaseScript where T : WeaponBaseScript
{
	public override void OnPostInstantiate()
	{
		base.OnPostInstantiate();
		LoadData();
	}

	/// <summary>
	/// Each stat is evaluated over levels 1 to the item's numLevels, as the item cards show them.
	/// An untuned stat gets its default: 1 for EffectScale, 0 otherwise.
	/// </summary>
	private void LoadData()
	{
		if (itemData == null)
		{
			L.LogError(gameObject.name + ": no itemData to load the weapon data from!");
			return;
		}

		int level = (equippedItem != null) ? equippedItem.Level : 1;

		Data d = new Data();
		d.Damage					= Evaluate(itemData.Damage, level, 0.0f);
		d.FireRate					= Evaluate(itemData.FireRate, level, 0.0f);
		d.ShootRange				= Evaluate(itemData.ShootRange, level, 0.0f);
		d.ShootSpeed				= Evaluate(itemData.ShootSpeed, level, 0.0f);
		d.DistToFrontOfProjectile	= Evaluate(itemData.DistToFrontOfProjectile, level, 0.0f);
		d.EffectScale				= Evaluate(itemData.EffectScale, level, 1.0f);
		d.RandomSpread				= Evaluate(itemData.RandomSpread, level, 0.0f);
		d.TurnAccelaration			= Evaluate(itemData.TurnAccelaration, level, 0.0f);
		d.DetectionAngle			= Evaluate(itemData.DetectionAngle, level, 0.0f);
		d.TriggerTime				= Evaluate(itemData.TriggerTime, level, 0.0f);
		d.AccuracyPercent			= Evaluate(itemData.AccuracyPercent, level, 0.0f);
		d.SpreadAngle				= Evaluate(itemData.SpreadAngle, level, 0.0f);
		d.SplashRadius				= Evaluate(itemData.SplashRadius, level, 0.0f);
		d.ActiveTime				= Evaluate(itemData.ActiveTime, level, 0.0f);
		d.CoolDownTime				= Evaluate(itemData.CoolDownTime, level, 0.0f);
		d.Accelaration				= Evaluate(itemData.Accelaration, level, 0.0f);
		d.DamageVariance			= Evaluate(itemData.DamageVariance, level, 0.0f);
		d.CriticalChance			= Evaluate(itemData.CriticalChance, level, 0.0f);
		data = d;
	}

	private float Evaluate(Tunable tunable, int level, float defaultValue)
	{
		if (tunable == null)
			return defaultValue;
		return tunable.Evaluate(1, itemData.numLevels, level, defaultValue);
	}
}
