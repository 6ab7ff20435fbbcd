/*
 * Base for boss behaviours: it shows a HUD health bar for this object while active and removes it
 * on exit or destruction. EnableHealthBar acts only when the requested state differs from the
 * current one.
 */
using UnityEngine;

public class BehBoss : BehBase
{
	private	HUD.HealthBar healthBar;
	
	public BehBoss()
	{
	}

	public override void OnEnter(BehBase last, object obj)
	{
		EnableHealthBar(true);
	}
	
	public override void OnExit(BehBase next)
	{
		EnableHealthBar(false);
	}
	
	public void OnDestroy()
	{
		EnableHealthBar(false);
		base.OnDestroy();
	}
	
	public void EnableHealthBar(bool e)
	{
		if (e && healthBar == null)
		{
			if (HUD.Instance)
			{
				healthBar = HUD.Instance.AddHealthBar(gameObject, true);
			}
		}
		else if (!e && healthBar != null)
		{
			if (HUD.Instance)
			{
				HUD.Instance.RemoveHealthBar(healthBar);
			}
			
			healthBar = null;
		}		
	}
}
