/*
 * Runtime debug and profiling tools for a Unity scene, driven by DebugOption and DebugOptionBool
 * entries whose callbacks do the work when an option changes. Some options switch parts of the
 * scene off and on: particles, colliders, car and garage objects, UI screens, lights and
 * renderers. Others log loaded objects with their runtime memory sizes. The snapshot options share
 * one array of weak references: Snap All fills it, Snap Difference narrows it to newly loaded
 * objects, and the output options read it, sorted by size or name. Update adds a memory stat, a
 * shader swap test and an optional busy-wait that lowers the frame rate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;


public class PerfManagerScript : MonoBehaviour
{
    /// <summary>
    /// GameObjects whose particle effects DisableParticles actually switched off, so turning
    /// particles back on restores only those; null while particles are enabled.
    /// </summary>
    private static ArrayList m_peffectGobs;
 
	private float m_particleTimer;
		
	/// <summary>
	/// Changing this calls onEnableParticlesCB, which records and disables effects when set false
	/// and restores them when set true.
	/// </summary>
	public static DebugOptionBool s_enableParticles = new DebugOptionBool("Debug/Enable Particles", true, onEnableParticlesCB);
	public static DebugOptionBool s_enableDamageNumbers = new DebugOptionBool("Debug/Enable Damage Numbers", true);
	public static DebugOptionBool s_enableDropLoot = new DebugOptionBool("Debug/Enable Drop Loot", true );

	/// <summary>
	/// Values 0 to 3 select a collider mode in onLimitedCollisionCB.
	/// </summary>
	static DebugOption s_limitedCollision = new DebugOption("Debug/LimitedCollision", 0f, 0f, 3f, onLimitedCollisionCB);

	/// <summary>
	/// Update acts on 1 (renderers on Character objects) and 2 (renderers on all scene
	/// GameObjects), only on non-desktop systems and only when the value changes.
	/// </summary>
	public static DebugOption s_enableMatTest = new DebugOption("Debug/MatTest", 0f, 0f, 2f, null, false, null, "mat" );
	/// <summary>
	/// Last mat test value seen by Update, so the shader swap runs once per change rather than
	/// every second.
	/// </summary>
	int enableMatTestLast = 0;
	
	public static DebugOptionBool s_enableMemStat = new DebugOptionBool("Debug/MemStat", false);
	/// <summary>
	/// Update fills this about once per second with the managed heap size in bytes, or with "off".
	/// </summary>
	public static DebugStat s_memStat = new DebugStat("Mem:", null );
	
	public static DebugOptionBool s_doCharacterCaching = new DebugOptionBool("Debug/Do Char Caching", true);
	public static DebugOptionBool s_doEffectCaching = new DebugOptionBool("Debug/Do Effect Caching", true);
	
	/// <summary>
	/// Each dump logs every loaded object of the type through ReportHierarchy, including objects
	/// that are not in the scene.
	/// </summary>
	public static DebugOptionBool s_profileDumpRenderers = new DebugOptionBool("Profile/Dump Renderers", false, OnProfileDump<Renderer>, false, null, "dumpren" );
	public static DebugOptionBool s_profileDumpmeshes = new DebugOptionBool("Profile/Dump Meshes", false, OnProfileDump<Mesh>, false, null, "dumpmes" );
	public static DebugOptionBool s_profileDumpTextures = new DebugOptionBool("Profile/Dump Textures", false, OnProfileDump<Texture>, false, null, "dumptex" );

	public static DebugOptionBool s_profileWeakOutputActiveShaders = new DebugOptionBool("Profile/O/P Active Shaders", false, OnOutputActiveShaders, false, null, "outshad" );
	
	/// <summary>
	/// Snap All must run first, because the difference and output options return without output
	/// while no snapshot exists.
	/// </summary>
	public static DebugOptionBool s_profileWeakSnapEverything = new DebugOptionBool("Profile/Snap All", false, OnProfileSnap<Object>, false, null, "snap" );
	public static DebugOptionBool s_profileWeakSnapDifference = new DebugOptionBool("Profile/Snap Difference", false, OnProfileSnapDifference<Object>, false, null, "dif" );	
	public static DebugOptionBool s_profileWeakSnapOutput = new DebugOptionBool("Profile/Sn. O/P All", false, OnOutputSnap<Object>, false, null, "outsnap" );
	/// <summary>
	/// When set, snapshot listings sort by full hierarchy name instead of by runtime memory size.
	/// </summary>
	public static DebugOptionBool s_profileOutputABC = new DebugOptionBool("Profile/Sn. O/P ABC", false );
	public static DebugOptionBool s_profileWeakSnapSummary = new DebugOptionBool("Profile/Sn. O/P Summary", false, OnOutputSummary, false, null, "summ" );

	/// <summary>
	/// Listings are sorted in ascending order; this option prints them from the end instead.
	/// </summary>
	public static DebugOptionBool s_profileOutputBiggestFirst = new DebugOptionBool("Profile/Sn. O/P Biggest first", false);
	
	public static DebugOptionBool s_profileWeakSnapOutputAudioClips = new DebugOptionBool("Profile/Sn. O/P AudioClips", false, OnOutputSnap<AudioClip>, false, null, "outclip" );
	public static DebugOptionBool s_profileWeakSnapOutputAudioSources = new DebugOptionBool("Profile/Sn. O/P AudioSources", false, OnOutputSnap<AudioSource>, false, null, "outau" );
	public static DebugOptionBool s_profileWeakSnapOutputGameObjects = new DebugOptionBool("Profile/Sn. O/P GameObjects", false, OnOutputSnap<GameObject>, false, null, "outgo" );
	public static DebugOptionBool s_profileWeakSnapOutputRenderers = new DebugOptionBool("Profile/Sn. O/P Renderers", false, OnOutputSnap<Renderer>, false, null, "outren" );
	public static DebugOptionBool s_profileWeakSnapOutputTextures = new DebugOptionBool("Profile/Sn. O/P Textures", false, OnOutputSnap<Texture>, false, null, "outtex" );
	public static DebugOptionBool s_profileWeakSnapOutputMeshColliders = new DebugOptionBool("Profile/Sn. O/P Mesh Colliders", false, OnOutputSnap<MeshCollider>, false, null, "outmcol" );
	public static DebugOptionBool s_profileWeakSnapOutputMeshes = new DebugOptionBool("Profile/Sn. O/P Meshes", false, OnOutputSnap<Mesh>, false, null, "outmes" );
	public static DebugOptionBool s_profileWeakSnapOutputRendereredTextures = new DebugOptionBool("Profile/Sn. O/P Rendered Textures", false, OnOutputSnapRenderedTextures);
	public static DebugOptionBool s_profileWeakSnapOutputFilteredMeshes = new DebugOptionBool("Profile/Sn. O/P Filtered Meshes", false, OnOutputSnapFilteredMeshes);
	public static DebugOptionBool s_profileOutputParents = new DebugOptionBool("Profile/Sn. O/P Parents", false, OnOutputSnapParents);
	
	/// <summary>
	/// Setting one of these options true deactivates its target and setting it false reactivates
	/// it, since every handler passes !b.
	/// </summary>
	public static DebugOptionBool s_profileDeactivateCar = new DebugOptionBool("Profile/Deact. car", false, DebugOptionDeactivateDelegate<CarControl>);
	public static DebugOptionBool s_profileDeactivateGarage = new DebugOptionBool("Profile/Deact. garage", false, DebugOptionDeactivateDelegate<GarageEnvironment>);
	public static DebugOptionBool s_profileDeactivateGarageWorld = new DebugOptionBool("Profile/Deact. gar. world", false, delegate(bool b, DebugOptionBool o) { SetActiveChildOf<GarageEnvironment>("WorldGeo", !b); });
	public static DebugOptionBool s_profileDeactivateGarageFX = new DebugOptionBool("Profile/Deact. gar. FX", false, delegate(bool b, DebugOptionBool o) { SetActiveChildOf<GarageEnvironment>("FX", !b); });
	
	public static DebugOptionBool s_profileDeactivateCarRenderers = new DebugOptionBool("Profile/Deact. car renderers", false, DebugOptionDeactivateRenderers<CarControl> );
	public static DebugOptionBool s_profileDeactivateGarageRenderers = new DebugOptionBool("Profile/Deact. gar. renderers", false, DebugOptionDeactivateRenderers<GarageEnvironment> );
	
	public static DebugOptionBool s_profileDeactivateGarageLights = new DebugOptionBool("Profile/Deact. gar. lights", false, DebugOptionDeactivate<GarageEnvironment, Light> );
	
	/// <summary>
	/// Under the three named GUI roots, only GameObjects that carry an Animation and whose names
	/// start with ButtonSheen are toggled.
	/// </summary>
	public static DebugOptionBool s_profileDeactivateSheen = new DebugOptionBool("Profile/Deact. UI Sheen", false, delegate(bool b, DebugOptionBool o) 
	{ 
		ActivateAllOfType<Animation>("/GUI_FrontEndBars", "ButtonSheen", !b);
		ActivateAllOfType<Animation>("/GUI_CarSelectScreen", "ButtonSheen", !b);
		ActivateAllOfType<Animation>("/GUI_LoadoutScreen", "ButtonSheen", !b);
	} );
	
	/// <summary>
	/// The active front-end screens are captured when the option turns on, so turning it off
	/// reactivates that same set rather than every screen.
	/// </summary>
	public static DebugOptionBool s_profileDeactivateUI = new DebugOptionBool("Profile/Deact. UI", false, delegate(bool b, DebugOptionBool o) 
	{
		if( b )
			s_activeScreens = BuildActiveList<FrontEndScreen>( "GUI_" );
		ActivateAll( s_activeScreens, !b );
	} );
		
	/// <summary>
	/// Number of busy-wait units spent per frame, each an empty loop of 100,000 iterations;
	/// UpdateSlowDownGame adjusts it every frame.
	/// </summary>
	static uint g_slowDownGameExtraTicks = 0;
	/// <summary>
	/// 0 turns the slowdown off; 1 to 4 pick a target frame rate from tfr.
	/// </summary>
	static DebugOption dbg_slowDownGame = new DebugOption("debug/slow down game", 0, 0, 4, null, false, null, "slow");

	public static DebugOptionBool s_profileEnumerateComponents = new DebugOptionBool("Profile/Enumerate components", false);
	
	/// <summary>
	/// Storing the listed root in lastEnumerated lets the Enum disable option address items by the
	/// numbers printed here.
	/// </summary>
	public static DebugOptionBool s_profileEnumerateTitlescreen = new DebugOptionBool("Profile/Enumerate Titlescreen", false, delegate(bool b, DebugOptionBool o) { 
	    lastEnumerated = GameObject.Find( "/GUI_TitleScreen" ).transform;
		ListAllUnder(string.Empty, 0, lastEnumerated, s_profileEnumerateComponents);
	});
	public static DebugOptionBool s_profileEnumerateGarage = new DebugOptionBool("Profile/Enumerate Garage", false, delegate(bool b, DebugOptionBool o) { 
		lastEnumerated = GarageEnvironment.Instance.transform;
		ListAllUnder(string.Empty, 0, lastEnumerated, s_profileEnumerateComponents);
	});	

	/// <summary>
	/// Restores whatever the previous value disabled before disabling the item with this number, so
	/// at most one item stays off; the numbers only match the last listing if the component
	/// enumeration setting has not changed since.
	/// </summary>
	public static DebugOption s_profileDisableEnum = new DebugOption("Profile/Enum disable", 0f, 0f, float.MaxValue, delegate(float value, DebugOption o) 
	{
		// These tests use Unity's object-to-bool conversion, so a destroyed object is skipped.
		if( lastThingDisabled as GameObject ) (lastThingDisabled as GameObject).SetActiveRecursively(true);
		else if( lastThingDisabled as Behaviour ) (lastThingDisabled as Behaviour).enabled = true;
		else if( lastThingDisabled as Renderer ) (lastThingDisabled as Renderer).enabled = true;
		lastThingDisabled = null;
		if( lastEnumerated == null ) return;
		// A component that is neither a Behaviour nor a Renderer, such as a Transform, is recorded
		// but not changed.
		EnableUnder( (int)value, 0, lastEnumerated, s_profileEnumerateComponents, false);
		lastThingDisabled = lastThingTouchedByEnum;
    });
	
	/// <summary>
	/// Numbers are counted under the title screen root, whichever root was listed last.
	/// </summary>
	public static DebugOption s_profileEnableEnum = new DebugOption("Profile/Enum enable", 0f, 0f, float.MaxValue, delegate(float value, DebugOption o) 
	{
		EnableUnder( (int)value, 0, GameObject.Find( "/GUI_TitleScreen" ).transform, s_profileEnumerateComponents, true);
	});

	static Transform lastEnumerated;
	static Object lastThingDisabled;
	static Object lastThingTouchedByEnum;
	
		/// <summary>
		/// FindObjectsOfTypeAll also returns objects outside the scene; when it finds more than
		/// one, only those with a parent transform are toggled, while a single result is toggled
		/// even if it is a root.
		/// </summary>
		static void DebugOptionDeactivateDelegate<T>(bool b, DebugOptionBool o) where T : Component
	{
		var values = Resources.FindObjectsOfTypeAll(typeof(T));
		foreach (T value in values)
		{
			if (value != null) {
				if (values.Length == 1 || value.transform.parent != null)
				{
					value.gameObject.SetActiveRecursively(!b);
				}
			}
		}
	}
	
	/// <summary>
	/// Only the first T found is used, and its named child is looked up with Transform.FindChild;
	/// nothing happens if either one is missing.
	/// </summary>
	static void SetActiveChildOf<T>(string name, bool b) where T : Component
	{
		var v = FindObjectOfType (typeof(T)) as Component;
		if( v != null )
		{
			var child = v.gameObject.transform.FindChild(name);
			if( child != null )
			{
				child.gameObject.SetActiveRecursively(b);
			}
		}
	}
	
	/// <summary>
	/// GetComponentsInChildren without the inactive flag skips renderers on inactive objects.
	/// </summary>
	static void DebugOptionDeactivateRenderers<T>(bool b, DebugOptionBool o) where T : Component
	{
		var v = FindObjectOfType (typeof(T)) as Component;
		if( v != null )
		{
			var renderers = v.gameObject.GetComponentsInChildren<Renderer>();
			foreach (var renderer in renderers)
			{
				renderer.enabled = !b;
			}
		}
	}
	
	/// <summary>
	/// Toggles the enabled flag of every DeactivateType component under the first T found, while
	/// the GameObjects themselves stay active.
	/// </summary>
	static void DebugOptionDeactivate<T, DeactivateType>(bool b, DebugOptionBool o) where T : Component where DeactivateType : Behaviour
	{
		var v = FindObjectOfType (typeof(T)) as Component;
		if( v != null )
		{
			var activators = v.gameObject.GetComponentsInChildren<DeactivateType>();
			foreach (var activator in activators)
			{
				activator.enabled = !b;
			}
		}
	}
	
	/// <summary>
	/// Passing true includes inactive children, which is what lets a later call reactivate the
	/// objects that this one deactivated.
	/// </summary>
	static void ActivateAllOfType<T>(string topName, string objName, bool b) where T : Behaviour
	{
		var top = GameObject.Find (topName);
		if( top != null )
		{
			var all = top.GetComponentsInChildren<T> (true);
			foreach (var val in all)
			{
				if (val.name.StartsWith (objName))
					val.gameObject.SetActiveRecursively (b);
			}
		}
	}
	
	/// <summary>
	/// Keeps only active GameObjects whose T component's name begins with nameStart and that are
	/// not hidden in the hierarchy; one GameObject holding several T components is added once for
	/// each.
	/// </summary>
	static List<GameObject> BuildActiveList<T>( string nameStart ) where T : Behaviour
	{
		var list = new List<GameObject>();
		var values = Resources.FindObjectsOfTypeAll(typeof(T));
		foreach (T value in values)
		{
			if ( value != null && value.gameObject.active && value.name.StartsWith (nameStart) && ( (value.hideFlags & HideFlags.HideInHierarchy) == 0 ) )
			{
				list.Add (value.gameObject);
			}
		}
		return list;
	}
	
	/// <summary>
	/// Null entries, such as screens destroyed since the list was built, are skipped.
	/// </summary>
	static void ActivateAll( List<GameObject> list, bool b )
	{
		foreach (var obj in list)
		{
			if (obj != null)
			{
				obj.SetActiveRecursively (b);
			}
		}		
	}
	
	static List<GameObject> s_activeScreens;
	
	/// <summary>
	/// Calls Refresh on each deactivation option that tests true; the garage lights option appears
	/// twice in this sequence.
	/// </summary>
	public static void RefreshDeactivations()
	{
		if( s_profileDeactivateCar )
			s_profileDeactivateCar.Refresh();
		if( s_profileDeactivateGarage )
			s_profileDeactivateGarage.Refresh();
		if( s_profileDeactivateGarageFX )
			s_profileDeactivateGarageFX.Refresh();
		if( s_profileDeactivateGarageLights )
			s_profileDeactivateGarageLights.Refresh();
		if( s_profileDeactivateGarageWorld )
			s_profileDeactivateGarageWorld.Refresh();
		if( s_profileDeactivateCarRenderers )
			s_profileDeactivateCarRenderers.Refresh();
		if( s_profileDeactivateGarageRenderers )
			s_profileDeactivateGarageRenderers.Refresh();
		if( s_profileDeactivateGarageLights )
			s_profileDeactivateGarageLights.Refresh();			
		if( s_profileDeactivateSheen )
			s_profileDeactivateSheen.Refresh();
	}
	
	/// <summary>
	/// Seconds until the next periodic pass in Update; it is reset to one second each time the pass
	/// runs.
	/// </summary>
	float	timer = 1.0f;
	void Start()
	{
		s_limitedCollision.Get();
		
		// delete all lights except sun
		Object[] lights = FindObjectsOfType(typeof(Light));
		foreach ( Object o in lights )
		{
			Light l = (Light)o;
			// Point, spot and area lights are removed by destroying their whole GameObject, so any
			// other components on it go too; directional lights remain.
			if ( l.type == LightType.Point || l.type == LightType.Spot || l.type == LightType.Area )
			{
				Destroy( l.gameObject );
			}
		}		
	}
	
	/// <summary>
	/// Real time of the previous slowdown update, used to measure frame length in real seconds.
	/// </summary>
	float lastRealtimeSinceStartup = Time.realtimeSinceStartup;

	/// <summary>
	/// Target frames per second for slowdown levels 1 to 4.
	/// </summary>
	float [] tfr = new float [] { 30, 20, 15, 10 };

	/// <summary>
	/// Clearing the statics means a later instance starts with no recorded particle objects and no
	/// colliders to restore.
	/// </summary>
	void OnDestroy()
	{
		m_peffectGobs = null;
		disabledObjects = null;
	}
	
	void Update()
	{
		UpdateSlowDownGame();
	
	    // we dont want to do this every frame
        if ((timer -= Time.deltaTime) <= 0)
		{
			// next frame time
			timer = 1;
			
			// The shader swap runs only on non-desktop systems, but enableMatTestLast is updated
			// on every system.
			if( GenUtil.GetGenericSystemType() != GenUtil.EGenericType.DESKTOP_COMPUTER )
			{
				Object[] os = null;
				// Comparing against the last value makes each change to 1 or 2 trigger exactly one
				// swap.
				if( (float)s_enableMatTest == 1 && (float)s_enableMatTest != enableMatTestLast ) os = System.Array.ConvertAll(FindObjectsOfType(typeof(Character)), ch=>((Character)ch).gameObject);
				if( (float)s_enableMatTest == 2 && (float)s_enableMatTest != enableMatTestLast ) os = FindSceneObjectsOfType(typeof(GameObject));
				if ( os != null )
				{
					Material mat = CommonPrefabsScript.get().diffuseMaterial;					
					foreach ( Object o in os )
					{
						GameObject obj = o as GameObject;
						Renderer [] rens = obj.GetComponentsInChildren<Renderer>();
						foreach ( Renderer r in rens )
						{
							// In mode 1 only SkinnedMeshRenderers change; the shader is set on the
							// shared material, so every renderer using that material is affected.
							if( (float)s_enableMatTest == 1 && !(r is SkinnedMeshRenderer) )
								continue;
							if ( r.sharedMaterial )
								r.sharedMaterial.shader = mat.shader;
						}
					}
				}		
			}
			enableMatTestLast = (int)(float)s_enableMatTest;
			
			if ( s_enableMemStat )
			{
				// The second collection picks up objects whose finalizers ran during
				// WaitForPendingFinalizers, so the figure counts only reachable managed memory.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				long m = GC.GetTotalMemory(true);
				s_memStat.value = m;
			}
			else
			{
				s_memStat.value = "off";
			}			
		}
	}
	
	/// <summary>
	/// Compares each real frame time with the target and adjusts a busy-wait to approach it. For
	/// level 1: target 30, cycle 1/30 ≈ 0.0333 s, extraTicksPerFrame 100/30 = 3; a frame longer
	/// than 0.0367 s removes 6 units, or resets the count to 0 if 6 or fewer remain, one shorter
	/// than 0.03 s adds 3, and anything in between leaves it unchanged.
	/// </summary>
	void UpdateSlowDownGame()
	{
		if( (float)dbg_slowDownGame == 0 )
			return;
			
		float deltaTime = Time.realtimeSinceStartup - lastRealtimeSinceStartup;
		deltaTime = Mathf.Clamp( deltaTime, 0.01f, 1.0f );		// in case of really low frame rate at start up
		lastRealtimeSinceStartup = Time.realtimeSinceStartup;
		
		// The option value is truncated to an integer and used as a 1-based index into tfr, so a
		// fractional value picks the lower level.
		float target = tfr[(int)(float)dbg_slowDownGame - 1];
	
		float targetCycleLength = 1.0f / target;
		const uint ticksPerFrame = 100;
		uint extraTicksPerFrame = ticksPerFrame / (uint)target;
	
		if( deltaTime > targetCycleLength * 1.1f )
		{
			// reduce extra ticks, but dont go below zero, and dont reduce it by much if its already below 2 frames worth of ticks.
			if( g_slowDownGameExtraTicks <= extraTicksPerFrame * 2 )
				g_slowDownGameExtraTicks = 0;
			else
				g_slowDownGameExtraTicks -= extraTicksPerFrame * 2;
		}
		else if( deltaTime < targetCycleLength * 0.9f )
		{
			g_slowDownGameExtraTicks += extraTicksPerFrame;
		}
		
		// Each unit is an empty nested loop of 100,000 iterations, so its real cost depends on the
		// device.
		for(uint i=0; i < g_slowDownGameExtraTicks; ++i)
		{
			for(int j=0; j < 100 * 1000; ++j)
			{
			}
		}
	}
	
	static void onEnableParticlesCB(bool b, DebugOptionBool debugOption)
	{
		if ( b )
		{
			// The fallback yields an empty loop when particles were never turned off; because
			// GetComponentsInChildren is used, each recorded object also re-enables effects on its
			// descendants.
			foreach ( GameObject o in m_peffectGobs ?? new ArrayList() )
			{	
				if (o==null) continue;
				ParticleEmitter[] pes = o.GetComponentsInChildren<ParticleEmitter>();
				foreach ( ParticleEmitter pe in pes )
				{
					pe.enabled = true;
				}
				ParticleRenderer[] prs = o.GetComponentsInChildren<ParticleRenderer>();
				foreach ( ParticleRenderer pr in prs )
				{
					pr.enabled = true;
				}
				ParticleSystem[] pss = o.GetComponentsInChildren<ParticleSystem>();
				foreach ( ParticleSystem ps in pss )
				{
					ps.enableEmission = true;
				}
			}
			// A null list marks particles as enabled again.
			m_peffectGobs = null;
		}
		else
		{
			m_peffectGobs = new ArrayList();
			DisableParticles();
		}
	}
	 
	/// <summary>
	/// Scans every active GameObject, switches off all emitters, particle renderers and emission
	/// under it, and records it only if something there was on. An object visited after an ancestor
	/// has already switched its effects off is not recorded, but the ancestor's record restores
	/// them.
	/// </summary>
	static void DisableParticles()	
	{
		Object[] os = FindObjectsOfType(typeof(GameObject));
		foreach ( Object o in os )
		{
			bool bDisabled = false;
			GameObject go = o as GameObject;
			ParticleEmitter[] pes = go.GetComponentsInChildren<ParticleEmitter>();
			if ( pes != null && pes.Length > 0 )
			{
				bool bFound = false;
				foreach ( ParticleEmitter pe in pes )
				{
					if ( pe.enabled )
					{
						bFound = true;										
					}
					pe.enabled = false;
				}
				if ( bFound )
				{
					bDisabled = true;
				}
			}
			ParticleRenderer[] prs = go.GetComponentsInChildren<ParticleRenderer>();
			if ( prs != null && prs.Length > 0 )
			{
				bool bFound = false;
				foreach ( ParticleRenderer pr in prs )
				{
					if ( pr.enabled ) 
					{
						bFound = true;
					}
					pr.enabled = false;
				}
				if ( bFound )
				{
					bDisabled = true;
				}
			}			
			ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
			if ( pss != null && pss.Length > 0 )
			{
				bool bFound = false;
				foreach ( ParticleSystem ps in pss )
				{
					if ( ps.enableEmission )
					{
						bFound = true;										
					}
					ps.enableEmission = false;
				}
				if ( bFound )
				{
					bDisabled = true;
				}
			}
			if ( bDisabled )
			{
				// Needs m_peffectGobs to be non-null, which onEnableParticlesCB ensures before
				// calling this.
				m_peffectGobs.Add( o );
			}
		}
	}
	
	/// <summary>
	/// Sets all three particle kinds under gob directly, without touching the record used by the
	/// particles option.
	/// </summary>
	public static void EnableParticlesOnGob( GameObject gob, bool enable )
	{
		ParticleEmitter[] pes = gob.GetComponentsInChildren<ParticleEmitter>();
		if ( pes != null && pes.Length > 0 )
		{
			foreach ( ParticleEmitter pe in pes )
			{
				pe.enabled = enable;
			}
		}
		ParticleRenderer[] prs = gob.GetComponentsInChildren<ParticleRenderer>();
		if ( prs != null && prs.Length > 0 )
		{
			foreach ( ParticleRenderer pr in prs )
			{
				pr.enabled = enable;
			}
		}			
		ParticleSystem[] pss = gob.GetComponentsInChildren<ParticleSystem>();
		if ( pss != null && pss.Length > 0 )
		{
			foreach ( ParticleSystem ps in pss )
			{
				ps.enableEmission = enable;
			}
		}
	}
	
	/// <summary>
	/// Sets the enabled flag of the Water component on every active GameObject that has one.
	/// </summary>
	static void DebugEnableWaterScriptCB(bool b, DebugOptionBool debugOption)
	{
		// enable/disable the water scripts.
		Object[] os = FindObjectsOfType(typeof(GameObject));
		foreach ( Object o in os )
		{
			GameObject go = o as GameObject;
			Water w = go.GetComponent<Water>();
			if ( w )
			{
				w.enabled = b;
			}
		}
	}
	
	/// <summary>
	/// Toggles only the MeshRenderer on the same GameObject as a Water component; the Water script
	/// itself is left as it is.
	/// </summary>
	static void DebugEnableWaterRendererCB(bool b, DebugOptionBool debugOption)
	{
		Object[] os = FindObjectsOfType(typeof(GameObject));
		foreach ( Object o in os )
		{
			GameObject go = o as GameObject;
			Water w = go.GetComponent<Water>();
			if ( w )
			{
				MeshRenderer r = go.GetComponent<MeshRenderer>();
				if ( r )
				{
					r.enabled = b;
				}
			}
		} 
	}
	
	/// <summary>
	/// Colliders disabled by the last limited-collision change, re-enabled at the start of the next
	/// change.
	/// </summary>
	static List<GameObject> disabledObjects;

	/// <summary>
	/// Modes: 0 turns FloorCube's collider off and restores everything; 1 keeps the floor on and
	/// disables the colliders of Collision and poles_collision under WorldGeo/Collision; 2 turns
	/// the floor off and disables the colliders of WorldGeo's children except those two; 3 keeps
	/// the floor on and disables every collider in WorldGeo's child list.
	/// </summary>
	static void onLimitedCollisionCB( float f, DebugOption debugOption )
	{
		// find world collision
		List<GameObject> world = new List<GameObject>();
		List<GameObject> limited = new List<GameObject>();
		GameObject worldGeo = GameObject.Find( "WorldGeo" );
		if ( worldGeo )
		{
			GameObject collisionGroup = GenUtil.findChild( worldGeo, "Collision" );
			if ( collisionGroup )
			{
				GameObject wc = GenUtil.findChild( collisionGroup, "Collision" );
				if ( wc ) { limited.Add(wc); }
				wc = GenUtil.findChild( collisionGroup, @"poles_collision" );
				if ( wc ) { limited.Add(wc); }
			}
			world = GenUtil.getChildren( worldGeo );
		}
				
		// find floor
		GameObject fc = GameObject.Find( "FloorCube" );
		
		// first of all, reset collision to how it was
		if ( fc )
		{
			fc.GetComponent<Collider>().enabled = f == 1 || f == 3 ? true : false;
		}
		// Only colliders that were enabled are recorded when disabled, so this restore never turns
		// on a collider that started off.
		if ( disabledObjects != null )
		{
			foreach ( GameObject go in disabledObjects )
			{
				Collider c = go.GetComponent<Collider>();
				if ( c ) c.enabled = true;
			}
		}
		disabledObjects = null;
		
		if ( f > 0 )
		{
			disabledObjects = new List<GameObject>();
	
			// Any positive value other than exactly 1 works on the world list.
			List<GameObject> list2Work = (f==1) ? limited : world;
			
			// look at world and floor list, and disable all colliders.
			foreach ( GameObject go in list2Work )
			{
				Collider c = go.GetComponent<Collider>();
				if ( c && c.enabled )
				{
					bool bDisable = true;
					// Mode 2 spares the limited colliders by comparing each object against that
					// list.
					if ( f==2 )
					{
						foreach ( GameObject color in limited )
						{
							if ( color == go )
							{
								bDisable = false;
								break;
							}
						}
					}
					if ( bDisable ) 
					{
						c.enabled = false;
						disabledObjects.Add(go);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Recursively puts parent names in front, e.g. a child C under B under root A with "/" gives
	/// "A/B/C".
	/// </summary>
	public static string CalculateLocationInHierarchy( GameObject objectAtLevel, string separator )
	{
		Transform o = objectAtLevel.transform.parent;
		if ( o != null )	// up hierarchy until we find no more parents
		{
			return CalculateLocationInHierarchy(o.gameObject, separator)+separator+objectAtLevel.name;
		}
		return objectAtLevel.name;
	}
	
	static void OnProfileDump<T>(bool b, DebugOptionBool o) where T : Object
	{
		ReportHierarchy<T>();
	}	
	
	static float BytesToKB( int size)
	{
		return (float)size / 1024f;
	}
	
	/// <summary>
	/// Returns the GameObject itself or the one a component is attached to; assets such as meshes
	/// and textures give null.
	/// </summary>
	static GameObject GetGameObject( Object obj )
	{
		GameObject gob = obj as GameObject;
		if ( gob != null ) return gob;
		Component com = obj as Component;
		if ( com != null ) return com.gameObject;
		return null;
	}
	
	/// <summary>
	/// Hierarchy path for scene objects, plain name for everything else.
	/// </summary>
	static string GetFullName( Object obj )
	{
		GameObject gob = GetGameObject( obj );
		if( gob != null )
		{
			return CalculateLocationInHierarchy(gob, "/");
		}
		return obj.name;
	}
	
	/// <summary>
	/// Produces "type \tsizeKB  \tname"; the size part is left out when the profiler reports zero
	/// or less, and a 2048-byte object shows as "2KB".
	/// </summary>
	static string GetObjLine( Object obj )
	{
		string sizeStr = string.Empty;
		int size = Profiler.GetRuntimeMemorySize(obj);
		if( size > 0 )
		{
			sizeStr = BytesToKB(size) + "KB" + "  \t";			
		}
		
		return obj.GetType().ToString() + " \t" + sizeStr + GetFullName( obj );
	}
	static void PrintObjLine( string prefix, Object obj )
	{		
		if ( obj != null )
			Debug.Log( prefix + GetObjLine( obj ) );
	}	
	static void PrintObjLine( Object obj )
	{		
		if ( obj != null )
			Debug.Log( GetObjLine( obj ) );
	}	
	/// <summary>
	/// FindObjectsOfTypeAll includes assets and inactive objects, not only active scene objects.
	/// </summary>
	static void ReportHierarchy<T>() where T : Object
	{
		Object [] gos = Resources.FindObjectsOfTypeAll(typeof(T));
		foreach ( Object o in gos )
		{
			PrintObjLine( o );
		}
	}
	
	/// <summary>
	/// Weak references let snapshotted objects still be unloaded or collected, so later outputs
	/// show only what is still alive.
	/// </summary>
	public static void OnProfileSnap<T>(bool b, DebugOptionBool o) where T : Object
	{
		Object [] objs = Resources.FindObjectsOfTypeAll(typeof(T));
		
		s_profileWeakSnapshot = new WeakReference[objs.Length];
		for ( int i = 0; i != objs.Length; ++i )
		{
			s_profileWeakSnapshot[i] = new WeakReference(objs[i]);
		}		
		
		Debug.Log( "Snap " + typeof(T) + " done!" );
	}
	/// <summary>
	/// Replaces the snapshot with objects of T that were not alive in the previous snapshot; slots
	/// for objects already known stay null, and GetObjList and GetParentList skip them. Each run
	/// therefore reports only what appeared since the run before.
	/// </summary>
	public static void OnProfileSnapDifference<T>(bool b, DebugOptionBool debugOption) where T : Object
	{
		if( s_profileWeakSnapshot == null ) return;
		
		// add all 'live' items to a hash table
		HashSet<Object> snapObjs = new HashSet<Object>();
		foreach ( WeakReference wr in s_profileWeakSnapshot )
		{
			if ( wr == null) continue;
			Object o = wr.Target as Object;
			if ( o != null )
			{
				snapObjs.Add( o );
			}
		}
		
		Object [] objs = Resources.FindObjectsOfTypeAll(typeof(T));
		
		s_profileWeakSnapshot = new WeakReference[objs.Length];
		for ( int i = 0; i != objs.Length; ++i )
		{
			if( !snapObjs.Contains( objs[i] ) )
			{
				s_profileWeakSnapshot[i] = new WeakReference(objs[i]);
			}
		}		
	}

	/// <summary>
	/// Orders types by full name so SnapSummary logs them alphabetically.
	/// </summary>
	class TypeComparer : IComparer<Type>
	{
	    public int Compare(Type a, Type b)
		{
			return string.Compare(a.ToString(), b.ToString());	// alphabetical
		}
	}
	
    private struct SummaryData
    {
        public int count;
        public int size;
    }	
	
	static void SnapSummary(List<Object> objs)
	{		
		Debug.Log ( objs.Count + " Objects found!" );
		
		TypeComparer tc = new TypeComparer();
		
		SortedDictionary<Type, SummaryData> sd = new SortedDictionary<Type, SummaryData>(tc);		
		
		foreach ( Object obj in objs )
		{
			Type type = obj.GetType();
			SummaryData sdd;
			if( !sd.TryGetValue( type, out sdd ) )
			{
				sdd = new SummaryData();
			}
			sdd.count++;
			sdd.size += Profiler.GetRuntimeMemorySize(obj);
			// TryGetValue hands back a copy of the struct, so the updated counts must be stored
			// back into the dictionary.
			sd[type] = sdd;
		}
		
		int totalSize = 0;
		
		var dicEm = sd.GetEnumerator();
		while ( dicEm.MoveNext() )
		{
			string type = dicEm.Current.Key.ToString();
			SummaryData value = dicEm.Current.Value;
			Debug.Log( type + ":\t" + value.count + " objects,\t"+BytesToKB(value.size) + "KB");
			totalSize += value.size;
		}
				
		Debug.Log( "Total size = " + BytesToKB(totalSize) + "KB");		
	}
	
	/// <summary>
	/// Skips empty slots and entries whose target is gone or is not a T.
	/// </summary>
	static List<Object> GetObjList<T>() where T : Object
	{
		List<Object> objs = new List<Object>();
		foreach ( WeakReference wr in s_profileWeakSnapshot )
		{
			if ( wr == null) continue;
			T o = wr.Target as T;
			if ( o != null )
			{
				objs.Add( o );
			}
		}
		return objs;
	}	
	/// <summary>
	/// Collects only root GameObjects that are still alive in the snapshot.
	/// </summary>
	static List<Object> GetParentList()
	{
		List<Object> objs = new List<Object>();
		foreach ( WeakReference wr in s_profileWeakSnapshot )
		{
			if ( wr == null) continue;
			GameObject o = wr.Target as GameObject;
			if ( o != null && o.transform.parent == null )
			{
				objs.Add( o );
			}
		}
		return objs;
	}	
	
	static WeakReference[] s_profileWeakSnapshot;
	
	static void OnOutputSummary(bool b, DebugOptionBool o)
	{
		if( s_profileWeakSnapshot == null ) return;
		
		SnapSummary(GetObjList<Object>());
	}	
	
	/// <summary>
	/// Orders by runtime memory size, smallest first.
	/// </summary>
	static private int Comparison<T>(T a, T b) where T : Object
    {
		int compare = Profiler.GetRuntimeMemorySize(a) - Profiler.GetRuntimeMemorySize(b);
		return compare;
    }	
	/// <summary>
	/// Orders by hierarchy path or name, using string comparison.
	/// </summary>
	static private int ComparisonABC<T>(T a, T b) where T : Object
    {
		int compare = string.Compare(GetFullName(a), GetFullName(b) );
		return compare;
    }	

	public static void OnOutputSnap<T>(bool b, DebugOptionBool o) where T : Object
	{
		OutputSnap( b, GetObjList<T> );
	}	
	public static void OnOutputSnapParents(bool b, DebugOptionBool o)
	{
		OutputSnap( b, GetParentList );
	}	
	
	delegate List<Object> OutputListDelegate();
	
	static void OutputSummary( List<Object> objs )
	{
		int count = 0;
		int runtimeSize = 0;
		
		foreach ( Object obj in objs )
		{
			if ( obj != null )
			{
				count++;
				runtimeSize += Profiler.GetRuntimeMemorySize(obj);
			}
		}
		Debug.Log ( "Num Objects found = " + count + ". Total size = "+BytesToKB(runtimeSize) + "KB" ); 		
	}
	
	/// <summary>
	/// Returns silently when there is no snapshot; otherwise sorts by name or size, prints in that
	/// order or reversed for biggest-first, then logs the count and total size.
	/// </summary>
	static void OutputSnap( bool b, OutputListDelegate fn )
	{
		if( s_profileWeakSnapshot == null ) return;
		
		List<Object> objs = fn();
		
		if ( s_profileOutputABC )
		{
			objs.Sort(ComparisonABC<Object>); 
		}
		else
		{
			objs.Sort(Comparison<Object>); // sort by size
		}
		
		if ( s_profileOutputBiggestFirst )
		{
			for ( int i = objs.Count-1; i >= 0; --i )
			{
				Object obj = objs[i];
				PrintObjLine(obj);
			}
		}
		else
		{
			for ( int i = 0; i != objs.Count; ++i )
			{
				Object obj = objs[i];
				PrintObjLine(obj);
			}
		}
		OutputSummary(objs);
	}	
	
	/// <summary>
	/// For each snapshotted renderer, logs one entry with the shader and main texture of every
	/// shared material that has a main texture; a renderer without such a material logs nothing.
	/// </summary>
	static void OnOutputSnapRenderedTextures(bool b, DebugOptionBool o)
	{
		if( s_profileWeakSnapshot == null ) return;
		
		List<Object> objs = GetObjList<Renderer>();
		
		if ( s_profileOutputABC )
		{
			objs.Sort(ComparisonABC<Object>); 
		}
		else
		{
			objs.Sort(Comparison<Object>); // sort by size
		}		

		for ( int i = 0; i != objs.Count; ++i )
		{
			string str = null;
			Renderer r = objs[i] as Renderer;
			foreach ( Material mat in r.sharedMaterials )
			{
				if( mat != null && mat.mainTexture != null )
				{
					if( str == null )
					{ 
						str = GetObjLine(objs[i]);
					}
					str += "\n\t"+GetObjLine(mat.shader);
					str += "\n\t"+GetObjLine(mat.mainTexture);			
				}
			}
			if( str != null )
			{
				Debug.Log( str );
			}
		}
	}
	/// <summary>
	/// A null filter or a missing mesh counts as zero bytes, which keeps the size sort defined for
	/// such filters.
	/// </summary>
	static int GetMeshMemory( MeshFilter filter )
	{
		if( filter == null || filter.sharedMesh == null ) 
			return 0;
		return Profiler.GetRuntimeMemorySize(filter.sharedMesh);
	}
	/// <summary>
	/// Sorts filters by the size of their mesh rather than by the size of the filter component.
	/// </summary>
	static private int ComparisonFilteredMesh(Object a, Object b)
    {
		int compare = GetMeshMemory( a as MeshFilter ) - GetMeshMemory( b as MeshFilter );
		return compare;
    }		
	static void OnOutputSnapFilteredMeshes(bool b, DebugOptionBool o)
	{
		if( s_profileWeakSnapshot == null ) return;
		
		List<Object> objs = GetObjList<MeshFilter>();
		
		if ( s_profileOutputABC )
		{
			objs.Sort(ComparisonABC<Object>); 
		}
		else
		{
			objs.Sort(ComparisonFilteredMesh); // sort by size
		}		

		for ( int i = 0; i != objs.Count; ++i )
		{
			MeshFilter filter = objs[i] as MeshFilter;
			if( filter.sharedMesh != null )
			{
				string str = GetObjLine(objs[i]);
				str += "\n\t"+GetObjLine(filter.sharedMesh);		
				Debug.Log( str );
			}
		}
	}	
	
	/// <summary>
	/// Lists every loaded shader alphabetically together with the active scene renderers that use
	/// it; shaders with no such renderer are not logged.
	/// </summary>
	static void OnOutputActiveShaders(bool b, DebugOptionBool o)
	{
		Object [] objs = Resources.FindObjectsOfTypeAll(typeof(Shader));
		List<Shader> shaders = new List<Shader>(objs.Length);
		for ( int i = 0; i != objs.Length; ++i )
		{
			shaders.Add(objs[i] as Shader);
		}
		shaders.Sort(ComparisonABC<Shader>);
		
		objs = FindObjectsOfType(typeof(Renderer));
			
		for ( int i = 0; i != shaders.Count; ++i )
		{
			Shader shader = shaders[i];
			string str = shader.name;
			bool bFound = false;
			foreach ( Renderer renderer in objs )
			{
				foreach( Material mat in renderer.sharedMaterials )
				{
					if( mat != null && mat.shader == shader )
					{
						str += "\n\t"+GetObjLine(renderer) + ": " + mat.name;
						bFound = true;
						// The break leaves only the material loop, so each renderer is listed once
						// per shader, under its first matching material.
						break;
					}
				}
			}

			if( bFound )
				Debug.Log( str );
		}		
	}
	
	/// <summary>
	/// Depth-first numbering: each GameObject takes the next number, then, when enumerateComponents
	/// is set, each of its components (Transform included) does, before its children. A root with
	/// two components and one child prints root 0, components 1 and 2, child 3. Returns the next
	/// unused number; " X" marks an inactive object or a disabled Behaviour or Renderer.
	/// </summary>
	static int ListAllUnder(string prefix, int count, Transform root, bool enumerateComponents)
	{
		String str = prefix + count + ": " + root.name+(root.gameObject.active?string.Empty:" X");
		count++;

		if( enumerateComponents )
		{
			var comps = root.gameObject.GetComponents<Component>();
			for ( int i = 0; i != comps.Length; ++i )
			{
				str += "\n\t"+prefix + count + "-- " + comps[i].GetType().ToString();
				if( comps[i] as Behaviour != null && !(comps[i] as Behaviour).enabled )
				{
					str += " X";
				}
				else if( comps[i] as Renderer != null && !(comps[i] as Renderer).enabled )
				{
					str += " X";
				}		
				
				count++;
				
			}
		}
		
		Debug.Log(str);
		
		for ( int i = 0; i != root.GetChildCount(); ++i )
		{
			count = ListAllUnder( prefix+"\t", count, root.GetChild(i), enumerateComponents );
		}
		return count;
	}
	
	/// <summary>
	/// Walks in the same order as ListAllUnder so that targetEnum matches a printed number; on a
	/// match it applies value and returns -1, which each calling level checks to stop the walk. If
	/// the target is not under root, nothing changes and the next unused number is returned.
	/// </summary>
	static int EnableUnder(int targetEnum, int count, Transform root, bool enumerateComponents, bool value)
	{
		if( count == targetEnum )
		{
			root.gameObject.SetActiveRecursively( value );
			lastThingTouchedByEnum = root.gameObject;
			return -1;
		}
		
		count++;
	
		if( enumerateComponents )
		{
			var comps = root.gameObject.GetComponents<Component>();
			for ( int i = 0; i != comps.Length; ++i )
			{
				if( count == targetEnum )
				{
					if( comps[i] as Behaviour != null ) (comps[i] as Behaviour).enabled = value;
					else if( comps[i] as Renderer != null ) (comps[i] as Renderer).enabled = value;
					lastThingTouchedByEnum = comps[i];
					return -1;
				}
				count++;
			}
		}
		
		for ( int i = 0; i != root.GetChildCount(); ++i )
		{
			count = EnableUnder( targetEnum, count, root.GetChild(i), enumerateComponents, value );
			if( count == -1 ) break;
		}		
		return count;
	}
	
	/// <summary>
	/// Gives the shared material of each renderer on an active object the common diffuse shader,
	/// which changes every renderer that shares those materials.
	/// </summary>
	public static void SwitchToSimpleShader( GameObject gameObject)
	{
		Renderer [] rends = gameObject.GetComponentsInChildren<Renderer>();
		foreach ( Renderer r in rends )
		{
			r.sharedMaterial.shader = CommonPrefabsScript.get().diffuseMaterial.shader;
		}
	}
}
