using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The object that CommonPrefabsLoader instantiates from its CommonObjectsAndPrefabs prefab. It
/// survives level loads, holds the prefabs and materials shared by the whole game, owns the shared
/// object recycler, and creates, shows, hides and removes the in-game HUD.
/// </summary>
public class CommonPrefabsScript : MonoBehaviour
{
	private static CommonPrefabsScript s_this = null;

	/// <summary>
	/// Null until the common prefabs object exists; nothing is created here.
	/// </summary>
	public static CommonPrefabsScript get()
	{
		return s_this;
	}

	// --- GUI
	public GameObject HudPrefab;
	public GameObject MenuPauseMenuPrefab;
	public GameObject OnboardingData;
	public Texture[] navArrows;

	// --- Gameplay
	public GameObject XPOrbPrefab;
	public GameObject PinataPrefab;
	public GameObject[] ZombiePrefabs;
	public GameObject AttackTrigger;
	public GameObject CarRingPointer;

	// --- Car FX
	public GameObject TireSkidPrefab;
	public GameObject TireSkidSmokePrefab;
	public GameObject SparksOneShotFX;
	public GameObject ReviveEffect;
	public GameObject CollectCharacterFX;

	// --- Zombie FX
	public GameObject BloodEffect1Prefab;
	public GameObject DamageTextPrefab;
	public GameObject GibsWithBloodEffects;
	public GameObject ZombieBloodOnScreenPrefab;
	public GameObject ZombieFlyingHeadPrefab;
	public GameObject[] BloodSplats;
	public GameObject[] BigBloodSplats;
	public GameObject[] BigBloodGibs;
	public GameObject[] FakeBloodSplats;

	// --- Explosions
	public GameObject GenericExplosionSmall;
	public GameObject GenericExplosionMed;
	public GameObject GenericExplosionBig;
	public GameObject GenericExplosionHuge;

	// --- Environment FX. dependentCarEnvironmentFX lines up index for index with both random lists.
	public GameObject[] randomDayEnvironmentFX;
	public GameObject[] randomNightEnvironmentFX;
	public GameObject[] dependentCarEnvironmentFX;

	// --- Materials
	public Material diffuseMaterial;

	[System.NonSerialized] public ParticleSystemRecyclerManager objectRecycler;

	private HUD m_hud = null;

	/// <summary>
	/// The HUD objects that were active when the HUD was hidden; showing it reactivates just
	/// these, so parts the HUD hid itself stay hidden.
	/// </summary>
	private List<GameObject> m_hiddenHudObjects = null;

	void Awake()
	{
		s_this = this;
		DontDestroyOnLoad(gameObject);
		objectRecycler = new ParticleSystemRecyclerManager();
	}

	void Update()
	{
		objectRecycler.Update();
	}

	void OnDestroy()
	{
		if (objectRecycler != null)
		{
			objectRecycler.OnDestroy();
		}

		if (s_this == this)
		{
			s_this = null;
		}
	}

	/// <summary>
	/// Showing creates the HUD from HudPrefab when none exists. Hiding keeps it, with its state,
	/// for the next show; with no HUD it does nothing.
	/// </summary>
	public void ShowHud(bool show)
	{
		if (!m_hud)
		{
			m_hud = HUD.Instance;
			m_hiddenHudObjects = null;
		}

		if (!m_hud)
		{
			if (!show)
				return;

			if (!HudPrefab)
			{
				L.LogError("CommonPrefabsScript: no HudPrefab to create the HUD from!");
				return;
			}

			GameObject hudObj = (GameObject)Instantiate(HudPrefab);
			m_hud = hudObj.GetComponent<HUD>();
			if (!m_hud)
			{
				L.LogError("CommonPrefabsScript: HudPrefab has no HUD script!");
				Destroy(hudObj);
				return;
			}
		}

		if (show)
		{
			if (m_hiddenHudObjects != null)
			{
				foreach (GameObject gob in m_hiddenHudObjects)
				{
					if (gob)
					{
						gob.active = true;
					}
				}
				m_hiddenHudObjects = null;
			}
		}
		else if (m_hiddenHudObjects == null)
		{
			m_hiddenHudObjects = new List<GameObject>();
			foreach (Transform t in m_hud.GetComponentsInChildren<Transform>(true))
			{
				if (t.gameObject.active)
				{
					m_hiddenHudObjects.Add(t.gameObject);
				}
			}
			foreach (GameObject gob in m_hiddenHudObjects)
			{
				gob.active = false;
			}
		}

		m_hud.OnShow(show);
	}

	/// <summary>
	/// Destroys the HUD; the next ShowHud(true) creates a new one.
	/// </summary>
	public void KillHud()
	{
		if (!m_hud)
		{
			m_hud = HUD.Instance;
		}

		if (m_hud)
		{
			Destroy(m_hud.gameObject);
		}

		m_hud = null;
		m_hiddenHudObjects = null;
	}
}
