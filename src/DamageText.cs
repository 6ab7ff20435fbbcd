/*
 * Floating damage number that rises, pops in scale and fades over a short lifetime, then destroys
 * its own GameObject. Show sets the text, start position and style. Update then counts timer down
 * from 1 to 0 over Lifetime seconds and calls a per-style motion method; the same timer drives
 * color and alpha. Normal and Critical numbers rise straight up with a scale pop at the start.
 * Weak numbers are thrown in a random horizontal direction and fall under gravity. The text takes
 * the player camera's rotation each frame.
 */
using UnityEngine;

public class DamageText : MonoBehaviour
{
	private const float FadeThreshold        = 0.1f;
    private const float PopThreshold         = 0.8f;
    private const float NormalPopScale       = 1.5f;
	private const float CriticalPopScale     = 2.5f;
	private const float NormalBaseScale      = 1.0f;
	private const float CriticalBaseScale    = 1.75f;
	private const float NormalLifetime       = 0.75f;
	private const float CriticalLifetime     = 1.5f;	// seconds
	private const float RiseDistance         = 5.0f;	// meters total
    private const float DisplayDelay         = 0.2f;  // seconds
	private const float WeakScale            = 1.0f;
	private const float MasterScale          = 1.35f;
	private const float WeakVelocityVertical = 8.0f;	// meters / sec
	private const float WeakVelocityHorizontal = 4.0f;  // meters / sec
	private const float WeakGravity          = 50.0f;	// meters / sec^2

    private readonly Color NormalStartColor = Color.yellow;
    private readonly Color NormalEndColor = new Color(0.9f, 0.5f, 0);
	private readonly Color CriticalStartColor = Color.yellow;
    private readonly Color CriticalEndColor   = new Color(0.9f, 0.5f, 0.0f);
    private readonly Color WeakColor = new Color(0.45f, 0.45f, 0.45f);

	private Camera playerCam;
	private Vector3 position;
	private Vector3 direction;
    private BriteviaText text;
	private float damage = 0.0f;
	/// <summary>
	/// Normalized remaining life: 1 at spawn, 0 at death. Show does not reset it.
	/// </summary>
	private float timer = 1.0f;
	private Style style;

	public enum Style
	{
		Normal,
		Critical,
		Weak
	}

	public Style ActiveStyle { get { return style; } }

	public void Show(float amount, Vector3 pos)
	{
		Show(amount, pos, Style.Normal);
	}

    public void Show(float amount, Vector3 pos, Style style)
    {
        if (text == null)
        {
            text = GetComponentInChildren<BriteviaText>();
        }
        // Damage accumulates across Show calls on one instance and is shown truncated with a floor
        // of 1, so 0.4 shows 1, and a further 1.3 (total 1.7) still shows 1.
        damage += amount;
        if (text != null)
        {
            int intDamage = (int)damage;
            if (intDamage < 1)
                intDamage = 1;
            if (GameData.GenericGameData.Game_useNegativeDamageText) {
               text.Text = "-" + intDamage.ToString();
            } else {
               text.Text = intDamage.ToString();
            }
            text.gameObject.layer = 0;
            // 4000 is Unity's overlay render queue, drawn after opaque and transparent geometry.
            text.gameObject.renderer.sharedMaterial.renderQueue = 4000;
		}
        position = pos;
		this.style = style;
		direction = new Vector3(0,1,0);
		if (style == DamageText.Style.Weak)
		{
			direction.x = Random.Range(-WeakVelocityHorizontal, WeakVelocityHorizontal);
			direction.y = WeakVelocityVertical;
			direction.z = Random.Range(-WeakVelocityHorizontal, WeakVelocityHorizontal);
		}
	}

	/// <summary>
	/// Weak uses the Normal lifetime of 0.75 seconds.
	/// </summary>
	private float Lifetime
	{
		get
		{
			return style == Style.Critical ? CriticalLifetime : NormalLifetime;
		}
    }

    void Start()
	{
		playerCam = GameManagerScript.get().Camera;
        gameObject.layer = 0;
	}

	void Update ()
	{
		if(CameraHeroMgr.IsDoingHeroCam())
		{
			// Returning before the timer step freezes the number while the hero camera runs.
			text.gameObject.renderer.enabled = false;
			return;
		}
        if (timer > 0.0f)
        {
			if (GameData.GenericGameData.Game_useDelayedDamageText && text != null) {
				// With delayed text, the number stays hidden for the first 20% of its life (0.15 s
				// for Normal) and appears as the pop ends.
				if (timer > PopThreshold) {
					text.gameObject.renderer.enabled = false;
				} else {
					text.gameObject.renderer.enabled = true;
				}
			}
		    // Dividing by Lifetime makes timer reach 0 after Lifetime seconds, whatever the style.
		    timer -= Time.deltaTime * 1.0f / Lifetime;
			if (timer <= 0.0f) {
				Destroy(gameObject);
				return;
			}
        }
        else
        {
            return;
        }
        switch (style)
		{
			case Style.Normal: UpdateNormal(); break;
			case Style.Critical: UpdateCritical(); break;
			case Style.Weak: UpdateWeak(); break;
		}
        if (playerCam != null)
        {
            transform.rotation = playerCam.transform.rotation;
        }

        if (text != null)
        {
            Color color = NormalStartColor;
            if (style == Style.Normal)
            {
                // Color moves from the start color to the end color as timer falls; at timer 0.5 a
                // Normal number is halfway from yellow to orange.
                float t = 1.0f - timer;
                Color colorDiff = NormalEndColor - NormalStartColor;
                color.r += colorDiff.r * t;
                color.g += colorDiff.g * t;
                color.b += colorDiff.b * t;
            }
            else if (style == Style.Critical)
            {
                float t = 1.0f - timer;
                Color colorDiff = CriticalEndColor - CriticalStartColor;
                color.r += colorDiff.r * t;
                color.g += colorDiff.g * t;
                color.b += colorDiff.b * t;
            }
            else if (style == Style.Weak)
            {
                color = WeakColor;
            }
            // Alpha fades linearly over the last 10% of life: timer 0.05 gives alpha 0.5.
            if (timer < FadeThreshold)
            {
                color.a = (timer * (1.0f / FadeThreshold));
            }
            else
            {
                color.a = 1.0f;
            }
            text.Color = color;
        }
	}

	private void UpdatePosition(float popScale, float baseScale)
	{
		// Summed over the lifetime this rises RiseDistance in total, 5 m in 0.75 s for Normal.
		position.y += Time.deltaTime * RiseDistance * (1.0f / Lifetime);
		transform.position = position;
		if (timer > PopThreshold)
		{
			const float PopRange = 1.0f - PopThreshold;
			// pop runs from popScale at timer 1 down to 1 at PopThreshold, then is multiplied by
			// baseScale and MasterScale. For Normal, timer 1 gives 1.5*1*1.35 ≈ 2.03, easing down
			// to baseScale*1.35 = 1.35 at PopThreshold, where the scale then stays.
			float pop = 1.0f + (timer - PopThreshold) * (1.0f / PopRange) * (popScale - 1.0f);
			pop *= baseScale * MasterScale;
			transform.localScale = new Vector3(pop, pop, pop);
		}
		else
		{
			transform.localScale = new Vector3(baseScale * MasterScale, baseScale * MasterScale, baseScale * MasterScale);
		}
	}

	private void UpdateNormal()
	{
		UpdatePosition(NormalPopScale, NormalBaseScale);
	}

	private void UpdateCritical()
	{
		// Critical pops from 2.5*1.75*1.35 ≈ 5.91 down to about 2.36, over a 1.5 s life.
		UpdatePosition(CriticalPopScale, CriticalBaseScale);
	}

	private void UpdateWeak()
	{
		float dt = Time.deltaTime;
		Vector3 velocity = direction;
		// Explicit integration: position moves by the current velocity times dt, then gravity
		// lowers the vertical speed, so a Weak number peaks after about 8/50 = 0.16 s.
		velocity.Scale(new Vector3(dt,dt,dt));
		position += velocity;
		transform.position = position;
		direction.y -= Time.deltaTime * WeakGravity;
		transform.localScale = new Vector3(MasterScale, MasterScale, MasterScale);
	}
}
