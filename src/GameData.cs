/*
 * Keeps every kind of game data in static arrays and lookup tables, loaded from tunable prefabs
 * whose child objects each carry one data component. The static constructor registers the data
 * types and runs Reload. Reload reads each prefab from Resources until data has loaded once and
 * the asset bundle exists; after that it reads the bundle's assets. LoadPrefabArray indexes every
 * child component by type in byType and by GameObject name in byName, and the Get and Find methods
 * read those tables. LoadBundle starts an async chain: OnBundleLoaded requests one asset per
 * registered type, and OnGameDataLoaded reloads and calls the caller's callback once all of them
 * are present.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Security;
using System.Security.Cryptography;

public class GameData
{
	/// <summary>
	/// Only Major and Minor are compared, in isThisVersionOrLess; Revision is not read in this
	/// class.
	/// </summary>
	public enum BinaryVersion
	{
		Major = 1,
		Minor = 2,
		Revision = 0
	}

	public static bool isThisVersionOrLess( int major, int minor )
	{
        // Major decides first and Minor only within the same Major, so (1, 2), (0, 1) and (0, 3)
        // pass while (1, 3) and (2, 0) fail.
        return major < (int)BinaryVersion.Major ||
               ( major == (int)BinaryVersion.Major && minor <= (int)BinaryVersion.Minor );
	}

	/// <summary>
	/// The bundle that DoesBundleExist checks for and LoadBundle loads.
	/// </summary>
	public const string BundlePath = "GameData.unity3d";
    /// <summary>
    /// A prefix that FindStoreDataByProductName removes from store product names before matching.
    /// </summary>
    public const string BundleIdentifier = "com.zenmetor.carszombies.";
	/// <summary>
	/// Rebuilt by Reload from every CollectibleData found in the arrays that LoadPrefabArray
	/// loaded.
	/// </summary>
	private static CollectibleData[] collectibles = null;
	private static CarData[] cars = null;
	private static ItemData[] items = null;
	private static TrinketData[] trinkets = null;
	private static TreasureData[] treasures = null;
	private static BuffData[] buffs = null;
	private static MissionData[] missions = null;
    private static StoreData[] products = null;
	private static ZombieLootTable[] zombieLootTables = null;
	private static LoadingScreenData[] loadingScreens = null;
	private static GenericGameData genericGameData = null;
	private static DailyRewardData dailyRewardData = null;
	private static ItemCardData itemCardData = null;
	private static LoadoutData loadoutData = null;
	
	// corresponding variables can be done on a per class basis, but this is easier for prototyping
	private static Dictionary<Type, object[]> byType = null;
	/// <summary>
	/// Keyed by each component's GameObject name. Dictionary.Add throws on a repeated key, so names
	/// must be unique across every type that LoadPrefabArray loads in one Reload.
	/// </summary>
	private static Dictionary<string, BaseData> byName = null;
	
	/// <summary>
	/// Holds loot tables by name. When two share a name, the first child wins and the second is
	/// logged and skipped.
	/// </summary>
	private static Dictionary<string, LootTable> lootTables = null;
	/// <summary>
	/// Sized to the loot prefab's child count, so children that were skipped leave null entries at
	/// the end.
	/// </summary>
	private static LootTable[] lootTableArray = null;
	private static LevelLootTable levelLootTable = null;
	
	/// <summary>
	/// The types whose assets must all be loaded before bundle data is accepted. OnBundleLoaded and
	/// AreAllAssetsLoaded iterate this list.
	/// </summary>
	private static List<Type> dataTypes = new List<Type>();
	/// <summary>
	/// Taken from the root of the StoreData prefab. GetProductIndex searches its layout.
	/// </summary>
	public static StoreLayout storeLayout;

	/// <summary>
	/// The types are registered before Reload runs. Because hasAnyData is still false at that
	/// point, this first load always reads from Resources.
	/// </summary>
	static GameData()
	{
		dataTypes.Add(typeof(CarData));
		dataTypes.Add(typeof(ItemData));
		dataTypes.Add(typeof(TrinketData));
		dataTypes.Add(typeof(TreasureData));
		dataTypes.Add(typeof(BuffData));
		dataTypes.Add(typeof(MissionData));
		dataTypes.Add(typeof(StoreData));
		dataTypes.Add(typeof(LoadingScreenData));
		dataTypes.Add(typeof(LootTable));
		dataTypes.Add(typeof(ZombieLootTable));
		dataTypes.Add(typeof(LevelLootTable));
		dataTypes.Add(typeof(GenericGameData));
		dataTypes.Add(typeof(DailyRewardData));
		dataTypes.Add(typeof(ItemCardData));
		dataTypes.Add(typeof(LoadoutData));
		Reload();
	}

	public static CollectibleData[] Collectibles
	{
		get { return collectibles; }
	}
	
	public static CarData[] Cars
	{
		get { return cars; }
	}
	
	public static ItemData[] Items
	{
		get { return items; }
	}
	
	public static TrinketData[] Trinkets
	{
		get { return trinkets; }
	}
	
	public static TreasureData[] Treasures
	{
		get { return treasures; }
	}
	
	public static BuffData[] Buffs
	{
		get { return buffs; }
	}
	
	public static MissionData[] Missions
	{
		get { return missions; }
	}

    public static StoreData[] Products
	{
		get { return products; }
	}

	public static LootTable[] LootTables
	{
		get { return lootTableArray; }
	}
	
	public static ZombieLootTable[] ZombieLootTables
	{
		get { return zombieLootTables; }
	}
	
	public static LoadingScreenData[] LoadingScreens
	{
		get { return loadingScreens; }
	}
	
	public static GenericGameData GenericGameData
	{
		get { return genericGameData; }
	}

	public static DailyRewardData DailyRewardData
	{
		get { return dailyRewardData; }
	}

	public static ItemCardData ItemCardData
	{
		get { return itemCardData; }
	}
	
	public static LoadoutData LoadoutData
	{
		get { return loadoutData; }
	}

	/// <summary>
	/// Set by CalcGearScoreRanges. A positive value in GenericGameData overrides the computed one.
	/// </summary>
	public static int minCarGearScore { get; private set;  }
	public static int maxCarGearScore { get; private set;  }

	/// <summary>
	/// True in demo builds, where HasCurrentData always reports true.
	/// </summary>
	public static bool DisableUpdating
	{
		get
		{
			return BuildConfig.EnableDemo;
		}
	}
	
	/// <summary>
	/// Looks up the exact type T. For example, Get&lt;CollectibleData&gt;() gives null because only
	/// the concrete registered types are keys. A type whose prefab was missing also gives null. The
	/// stored array is the T[] that LoadPrefabArray built, so the cast keeps it.
	/// </summary>
	public static T[] Get<T>() where T : BaseData
	{
		System.Type t = typeof(T);
		
		object[] value;
		if( byType.TryGetValue( t, out value ) )
		{
			return value as T[];
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Returns null when the name is unknown or its component is not a T. Because of the is test, a
	/// subclass of T also matches.
	/// </summary>
	public static T Find<T>(string name) where T : BaseData
	{
		BaseData value;
		if (byName.TryGetValue(name, out value) && value is T)
		{
			return value as T;
		}
		return null;
	}
    
    /// <summary>
    /// Requires the identifier to appear in the name. It then drops as many leading characters as
    /// the identifier is long and compares the remainder with each product's productName. For a
    /// name made of the identifier followed by a short name, the short name is what gets matched.
    /// The result is null when the identifier is absent or no product matches.
    /// </summary>
    public static StoreData FindStoreDataByProductName(string productName)
    {
        int i = productName.IndexOf(BundleIdentifier);
        if (i == -1)
        {
            Debug.LogWarning("WARNING: unable to locate bundle identifier " + BundleIdentifier + " in product " + productName);
            return null;
        }
        
        string stripped = productName.Substring(BundleIdentifier.Length);
        
        Debug.Log("Searching for product using short name " + stripped);
        foreach (StoreData sd in Products)
        {
            if (sd.productName == stripped)
            {
                return sd;
            }
        }
        
        return null;
    }



	/// <summary>
	/// Returns null for unknown names. Only tables loaded by Reload from the LootTable prefab are
	/// found.
	/// </summary>
	public static LootTable FindLootTable(string name)
	{
		LootTable table;
		if (lootTables.TryGetValue(name, out table))
		{
			return table;
		}
		else
		{
			return null;
		}
	}
	
	/// <summary>
	/// Picks the applicable table with the latest base mission for the object's character type,
	/// using the current mission from the game manager. Specific tables beat Any tables whenever
	/// one applies. Example: at level 2, mission 3, with specific tables based at (1, 5), (2, 1)
	/// and (2, 4), the (2, 4) table is too far and (2, 1) is chosen. Among tables with the same
	/// base mission, the later one in the array wins. The result is null without a Character
	/// component or a known mission.
	/// </summary>
	public static ZombieLootTable FindZombieLootTable( GameObject obj )
	{
		// get our character
		Character character = obj.GetComponent<Character>();
		if( character == null )
		{
			return null;
		}
		Character.ECharacterType charType = character.GetCharacterType();

		// get the current mission
		MissionData mission = Find<MissionData>( GameManagerScript.get().levelParams.missionData.name  );
		if( mission == null )
		{
			return null;
		}

		// figure out which is the right one
		ZombieLootTable rightTable = null;
		// Pass 0 skips Any tables. Pass 1 runs only if pass 0 found nothing, and then considers
		// every table.
		for( int i = 0; i < 2; ++i )
		{
			foreach( ZombieLootTable lootTable in zombieLootTables )
			{
				if( i == 0 && lootTable.zombieType == Character.ECharacterType.Any )
				{
					// the first run through only looks for the specific ones
					continue;
				}

				// should we consider this loot table at all?
				if(	lootTable.zombieType != Character.ECharacterType.Any
				&&	lootTable.zombieType != charType )
				{
					// zombies don't match
					continue;
				}
				// A table applies only when its base mission is no later than the current one: the
				// level decides first and the mission only within the same level, so level 2,
				// mission 3 includes a table based at (1, 5).
				if(	lootTable.baseMission.levelID > mission.levelID )
				{
					// in a level too far
					continue;
				}
				if(	lootTable.baseMission.levelID == mission.levelID && lootTable.baseMission.missionID > mission.missionID )
				{
					// in a mission too far
					continue;
				}

				// is this the best we've found so far?
				if( rightTable != null )
				{
					// ignore levels lower than our current choice
					if( rightTable.baseMission.levelID > lootTable.baseMission.levelID )
					{
						continue;
					}
					// ignore missions that are lower that our current choice (but in the same level)
					if( rightTable.baseMission.levelID == lootTable.baseMission.levelID && rightTable.baseMission.missionID > lootTable.baseMission.missionID )
					{
						continue;
					}
				}

				// we have a new best table
				rightTable = lootTable;
			}
			
			// After pass 0, a non-null choice must be specific, so the search stops there.
			if( rightTable != null )
			{
				if( rightTable.zombieType != Character.ECharacterType.Any )
				{
					// we've already found a specialized choice
					break;
				}
			}
		}

		return rightTable;
	}
	
	/// <summary>
	/// Returns null when no loot table has that name. Otherwise the table's own Roll produces the
	/// count items.
	/// </summary>
	public static CollectibleData[] LootRoll(string tableName, int count)
	{
		LootTable table = FindLootTable(tableName);
		if (table != null)
		{
			return table.Roll(count);
		}
		return null;
	}
	
	/// <summary>
	/// levelLootTable stays null when Reload found no LevelLootTable prefab.
	/// </summary>
	public static CollectibleData[] LevelLootRoll(int level,int count)
	{
		return levelLootTable.Roll(level, count);
	}


	/// <summary>
	/// Returns the first position in storeLayout.layout whose GameObject name matches, or -1.
	/// </summary>
	public static int GetProductIndex(string name)
	{
		for (int i = 0; i < storeLayout.layout.Length; i++)
		{
			StoreData ld = storeLayout.layout[i];
			if (ld.name == name)
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// hasStartedLoading is set by LoadBundle. hasAnyData is set at the end of Reload and makes
	/// later loads use bundle paths when the bundle exists. hasBundle only caches a positive
	/// existence check.
	/// </summary>
	private static bool hasStartedLoading = false;
	private static bool hasCurrentData = false;
	private static bool hasAnyData = false;
	private static bool hasBundle = false;
	public static bool HasStartedLoading { get { return hasStartedLoading; } }
	public static bool HasAnyData { get { return hasAnyData; } }
	/// <summary>
	/// Reports true in demo builds and false when the bundle can't be used. Otherwise it returns
	/// the flag last written through the setter, which this class never writes itself.
	/// </summary>
	public static bool HasCurrentData 
	{ 
		get 
		{ 
			if( DisableUpdating ) return true;
			if( !CanLoadBundle ) return false;
			return hasCurrentData; 
		} 
		set 
		{ 
			hasCurrentData = value; 
		}
	}
	
	// load the default data that ships packaged in the build
	public static void LoadDefaultData()
	{
		GameData.Reload();
	}

	/// <summary>
	/// Reads the arrays filled by Reload, so at least one Reload must have completed first.
	/// </summary>
	public static void ClearCachedReferences()
	{
		foreach( CollectibleData data in collectibles )
		{
			data.iconLocked.ClearCachedReference();
			data.iconUnlocked.ClearCachedReference();
		}
		foreach( CarData data in cars )
		{
			data.prefab.ClearCachedReference();
		}
		foreach( ItemData data in items )
		{
			data.prefab1.prefab.ClearCachedReference();
			data.prefab2.prefab.ClearCachedReference();
		}
	}


	/// <summary>
	/// Only a true result is cached. A false result is queried again from BundleLoader on every
	/// read.
	/// </summary>
	public static bool DoesBundleExist
	{
		get
		{
			if( hasBundle ) return true;
			
			hasBundle = BundleLoader.DoesBundleExist( BundlePath );
			return hasBundle;
		}
	}

	/// <summary>
	/// Stored by LoadBundle and invoked by OnGameDataLoaded after the reload that follows a
	/// complete asset set.
	/// </summary>
	private static System.Action onBundleLoadComplete = null;
	/// <summary>
	/// Starts the chain: the bundle load calls OnBundleLoaded, each asset load calls
	/// OnGameDataLoaded, and the final reload calls onLoadComplete.
	/// </summary>
	public static void LoadBundle( System.Action onLoadComplete )
	{
		Debug.Log( "Loading: " + BundlePath );
		BundleLoader.LoadBundleAsync( BundlePath, OnBundleLoaded );
		onBundleLoadComplete = onLoadComplete;
		
		hasStartedLoading = true;
	}

	/// <summary>
	/// The paths come from GetGameDataAssetPath. They use the bundle form only when data has
	/// already loaded once and the bundle exists.
	/// </summary>
	private static void OnBundleLoaded()
	{
		foreach( Type t in dataTypes )
		{
			BundleLoader.LoadAssetAsync( GetGameDataAssetPath( t ), OnGameDataLoaded );
		}
	}

	/// <summary>
	/// Runs after each asset finishes loading. It reloads and notifies only once it finds every
	/// registered type's asset loaded.
	/// </summary>
	private static void OnGameDataLoaded()
	{
		if( AreAllAssetsLoaded() )
		{
			Reload();
			onBundleLoadComplete();
		}
	}

	private static bool AreAllAssetsLoaded()
	{
		foreach( Type t in dataTypes )
		{
			if( !IsAssetLoaded( t ) )
			{
				return false;
			}
		}
		return true;
	}
	
	private static bool IsAssetLoaded( Type t )
	{
		string assetName = GetGameDataAssetPath( t );
		return BundleLoader.IsAssetLoaded( assetName );
	}

	/// <summary>
	/// Both conditions are needed: data must have loaded at least once, and the bundle must exist.
	/// </summary>
	private static bool CanLoadBundle
	{
		get
		{
			if( !hasAnyData ) return false;
			if( !DoesBundleExist ) return false;
			
			return true;
		}
	}

	/// <summary>
	/// For CarData this gives Resources path Tunables/CarData, or the full project path ending in
	/// CarData.prefab for the bundle. Type.ToString() gives the full type name, which for a type
	/// with no namespace is just the class name.
	/// </summary>
	private static string GetGameDataAssetPath( Type t )
	{
		if( !CanLoadBundle )
		{
			return "Tunables/" + t.ToString();
		}
		else
		{
			return "Assets/Game/Resources/Tunables/" + t.ToString() + ".prefab";
		}
	}

	/// <summary>
	/// Returns null when the asset is missing or is not a GameObject.
	/// </summary>
	private static GameObject LoadPrefab<T>()
	{
		string assetName = GetGameDataAssetPath( typeof( T ) );
		if( !CanLoadBundle )
		{
			return Resources.Load( assetName ) as GameObject;
		}
		else
		{
			return BundleLoader.GetLoadedAsset( assetName ) as GameObject;
		}
	}
	
	

	/// <summary>
	/// Every lookup table is recreated first, so entries from an earlier load don't linger and
	/// byName.Add doesn't collide with them. The order of steps matters. Arrays must load before
	/// collectibles are combined. StoreData must load before storeLayout is read. Items, Cars,
	/// Treasures and GenericGameData must be set before verification and gear scores. Reload always
	/// returns true.
	/// </summary>
	public static bool Reload()
	{
		// prepare data structures
		byType = new Dictionary<System.Type, object[]>();
		byName = new Dictionary<string, BaseData>();
		lootTables = new Dictionary<string, LootTable>();
		levelLootTable = null;
	
		// Receives each prefab root in turn. Only the root of the StoreData prefab is used, for
		// storeLayout.
		GameObject clidata;
		
		// actually pull in the data.
		cars = LoadPrefabArray<CarData>(out clidata);
		items = LoadPrefabArray<ItemData>(out clidata);
		trinkets = LoadPrefabArray<TrinketData>(out clidata);
		treasures = LoadPrefabArray<TreasureData>(out clidata);
		buffs = LoadPrefabArray<BuffData>(out clidata);
		missions = LoadPrefabArray<MissionData>(out clidata);
		zombieLootTables = LoadPrefabArray<ZombieLootTable>(out clidata);
		loadingScreens = LoadPrefabArray<LoadingScreenData>(out clidata);
	
		genericGameData = LoadPrefab<GenericGameData>().GetComponent<GenericGameData>();
		dailyRewardData = LoadPrefab<DailyRewardData>().GetComponent<DailyRewardData>();
		itemCardData = LoadPrefab<ItemCardData>().GetComponent<ItemCardData>();
		products = LoadPrefabArray<StoreData>(out clidata);
		storeLayout = clidata.GetComponent<StoreLayout>();

		// The flag is cleared here, so the store sticker is updated once per detected data update.
		if (UpdateDialog.NewDataFound)
		{
			Debug.Log("New data found. Updating Store sticker");
			Profile.UpdateStoreStickerData(storeLayout.sticker);
			UpdateDialog.NewDataFound = false;
		}

		// do these things after the others, since we combine all the collectibles
		int numCollectibles = 0; foreach (object[] objs in byType.Values) { foreach (object obj in objs) { CollectibleData data = obj as CollectibleData; if (data != null) numCollectibles ++; } }
		collectibles = new CollectibleData[numCollectibles];
		numCollectibles = 0; foreach (object[] objs in byType.Values) { foreach (object obj in objs) { CollectibleData data = obj as CollectibleData; if (data != null) { collectibles[numCollectibles] = data; numCollectibles ++; } } }
		
		// Loot tables are read from the prefab's children directly, so they are not registered in
		// byType or byName.
		GameObject lootTableGO = LoadPrefab<LootTable>();
		if (lootTableGO != null)
		{
			int count = lootTableGO.transform.childCount;
			for (int i = 0; i < count; i++)
			{
				GameObject obj = lootTableGO.transform.GetChild(i).gameObject;
				LootTable lootTable = obj.GetComponent<LootTable>();
				if (lootTable != null)
				{
					if (lootTables.ContainsKey(lootTable.name))
					{
						Debug.LogWarning("Loot table " + lootTable.name + " exists twice. Ignoring 2nd entry");
					}
					else
					{
						lootTables.Add(lootTable.name, lootTable);
					}
				}
			}
			// Example: 5 children with one duplicate name give 4 tables and a trailing null entry.
			lootTableArray = new LootTable[count];
			int x = 0;
			foreach(LootTable table in lootTables.Values)
			{
				lootTableArray[x]=table;
				x++;
			}
		}
		
		loadoutData = LoadPrefab<LoadoutData>().GetComponent<LoadoutData>();

		LoadoutSale.LoadSaleData();
		
		// grab the treasure level
		GameObject lvlData = LoadPrefab<LevelLootTable>();
		if (lvlData != null)
		{
			levelLootTable = lvlData.GetComponent<LevelLootTable>();
		}
		
		
		
		
		VerifyCardData();
		CalcGearScoreRanges();
		
		// Set last, so until one Reload has finished, every asset path points at Resources.
		hasAnyData = true;
		return true;
	}
	

	
	// maps arrays into byType and byName for easy lookup, to streamline grabbing valid items by type or name
	// out variable is required to be set since Unity doesn't call Awake() on Asset GameObjects
	private static T[] LoadPrefabArray<T>(out GameObject resultObject) where T : Component
	{
		T[] all_objs = null;
		int count = 0;
	
		GameObject clidata = LoadPrefab<T>();
		// Unity's bool conversion is false for a null or destroyed object.
		if (clidata)
		{
			for (int i = 0; i < clidata.transform.childCount; i ++)
			{
				GameObject obj = clidata.transform.GetChild(i).gameObject;
				T data = obj.GetComponent<T>();
				if (data != null)
				{
					count ++;
				}
			}
			all_objs = new T[count];
		
			count = 0;
			for (int i = 0; i < clidata.transform.childCount; i ++)
			{
				GameObject obj = clidata.transform.GetChild(i).gameObject;
				T data = obj.GetComponent<T>();
				if (data != null)
				{
					all_objs[count] = data;
					count ++;
					byName.Add (data.name, data as BaseData);
				}
			}
		}
		byType.Add(typeof(T), all_objs);
		resultObject = clidata;
		return all_objs;
	}
	
	/// <summary>
	/// For one pack: count is the number of cards seen. Slot n-1 records whether collectors number
	/// n is taken (Key) and which card took it (Value).
	/// </summary>
	private class PackVerifyData
	{
		public int count;
		
		public KeyValuePair<bool, string>[] collectorsNumbers;
	}

	/// <summary>
	/// Runs only on desktop and only logs. It checks that each card's collectors number fits its
	/// pack and is unique, that each pack's card count matches ItemCardData.TotalNumber, and that
	/// item and car flurryIDs are set, in range and unique.
	/// </summary>
	private static void VerifyCardData ()
	{
		if(GenUtil.GetGenericSystemType() != GenUtil.EGenericType.DESKTOP_COMPUTER)
		{
			return;
		}
		
		Dictionary<string, PackVerifyData> packDatas = new Dictionary<string, PackVerifyData>();
		
		foreach(CardData.PackType packType in Enum.GetValues(typeof(CardData.PackType)))
		{
			PackVerifyData pvd = new PackVerifyData();
			pvd.count = 0;
			pvd.collectorsNumbers = new KeyValuePair<bool, string>[ItemCardData.TotalNumber(packType)];
			packDatas.Add(packType.ToString(), pvd);
		}
		
		List<string> badItems = new List<string>();
		List<string> duplicates = new List<string>();
		
		List<CardData> cardDatas = new List<CardData>(Items);
		cardDatas.AddRange(Cars);
		cardDatas.AddRange(Treasures);
		
		foreach(CardData cd in cardDatas)
		{
			string packTypeString = cd.packType.ToString();
			PackVerifyData pvd = packDatas[packTypeString];
			
			pvd.count += 1;
			
			// With TotalNumber 50, numbers 1 to 50 are accepted and 0 or 51 are rejected. Rejected
			// cards still count toward the pack total.
			if(cd.collectorsNumber <= 0 || cd.collectorsNumber > ItemCardData.TotalNumber(cd.packType))
			{
				badItems.Add(cd.name);
				continue;
			}
			
			//check if its a duplicate?
			
			KeyValuePair<bool, string> numKVP = pvd.collectorsNumbers[cd.collectorsNumber-1];
			// On a clash, the first holder's name is added once and each later card is added every
			// time.
			if(numKVP.Key)
			{
				if(duplicates.FindIndex(delegate(string s){ return s == numKVP.Value;}) == -1)
				{
					duplicates.Add(numKVP.Value);
				}
				duplicates.Add(cd.name);
				continue;
			}
			else
			{
				numKVP = new KeyValuePair<bool, string>(true, cd.name);
				pvd.collectorsNumbers[cd.collectorsNumber-1] = numKVP;
			}
		}
		
		foreach(CardData.PackType packType in Enum.GetValues(typeof(CardData.PackType)))
		{
			// None is excluded from the count check but still collects cards above.
			if(packType == CardData.PackType.None)
				continue;
			
			PackVerifyData pvd = packDatas[packType.ToString()];
			if(pvd.count != ItemCardData.TotalNumber(packType))
			{
				L.LogWarning(string.Format("ItemCardData: Pack Card Total mismatch: {0} Pack should have {1} cards, currenly has {2}!", packType.ToString(), ItemCardData.TotalNumber(packType), pvd.count));
			}
		}
		
		string duplicateString = null;
		foreach(string str in duplicates)
		{
			// Builds one comma-separated warning. The list ends with a trailing separator.
			if(string.IsNullOrEmpty(duplicateString)) duplicateString = "Duplicate Collectors Numbers found for: ";
			duplicateString += str + ", ";
		}
		if(!string.IsNullOrEmpty(duplicateString))
			L.LogWarning(duplicateString);
		
		string badItemString = null;
		foreach(string str in badItems)
		{
			if(string.IsNullOrEmpty(badItemString)) badItemString = "Bad Collectors Numbers found for: ";
			badItemString += str + ", ";
		}
		if(!string.IsNullOrEmpty(badItemString))
			L.LogWarning(badItemString);
		
		
		// check to make sure ItemData's flurryIDs are unique and not 0
		for(int i = 0; i < Items.Length; ++i)
		{
			int v = Items[i].flurryID;
			if(v == 0)
			{
				L.LogError("ItemData "+Items[i].name+": flurryID not set!  You must set this!!");
				continue;
			}
			
			// 255 >> 1 is 127, so the largest accepted id is 127 and the message reports 128 as
			// the bound.
			if( v > Byte.MaxValue >> 1 )
				L.LogError("ItemData "+Items[i].name+" flurryID is TOO BIG!  Must be less than " + ( (int)(Byte.MaxValue >> 1) + 1 ) );
			
			// Each duplicate pair is reported once, from the earlier index.
			for(int j = i+1; j < Items.Length; ++j)
			{
				if(Items[j].flurryID == v)
					L.LogError("ItemData "+Items[i].name+" has same flurryID as "+Items[j].name+"! FIX!!");
			}
		}
		
		// check to make sure CarData's flurryIDs are unique and not 0
		for(int i = 0; i < Cars.Length; ++i)
		{
			int v = Cars[i].flurryID;
			if(v == 0)
			{
				L.LogError("CarData "+Cars[i].name+": flurryID not set!  You must set this!!");
				continue;
			}
			
			if( v > Byte.MaxValue >> 1 )
				L.LogError("CarData "+Cars[i].name+" flurryID is TOO BIG!  Must be less than " + ( (int)(Byte.MaxValue >> 1) + 1 ) );
			
			for(int j = i+1; j < Cars.Length; ++j)
			{
				if(Cars[j].flurryID == v)
					L.LogError("CarData "+Cars[i].name+" has same flurryID as "+Cars[j].name+"! FIX!!");
			}
		}
		
		
	}


	/// <summary>
	/// Because of this guard, later Reloads keep the ranges computed the first time.
	/// </summary>
	private static bool calculatedGearScores = false;
	private static void CalcGearScoreRanges()
	{
		// we need to do this just once
		if( calculatedGearScores ) return;
		calculatedGearScores = true;
		
		
		// The best max-level item score per itemSlot value, with the index of the item that holds
		// it. The arrays are indexed by the slot cast to int.
		int[] maxWeaponScore = new int[5] { 0,0,0,0,0 };
		int[] maxWeaponScore_ID = new int[5] { -1, -1, -1, -1, -1 };
		for( int i = 0; i < Items.Length; ++i )
		{
			ItemData item = Items[i];
			int itemScore = item.ItemScore( item.numLevels );
			if( itemScore > maxWeaponScore[(int)item.itemSlot] )
			{
				maxWeaponScore[(int)item.itemSlot] = itemScore;
				maxWeaponScore_ID[(int)item.itemSlot] = i;
			}
		}

		minCarGearScore = int.MaxValue;
		int minCarID = -1;
		maxCarGearScore = 0;
		int maxCarID = -1;
		int maxCarNoWeapons = 0;
		int maxCarNoWeaponsID = -1;
		for( int i = 0; i < Cars.Length; ++i )
		{
			CarData car = Cars[i];
			
			// A car's lowest score is taken at level 1.
			int lowestCarScore = car.ItemScore(1);
			if( lowestCarScore < minCarGearScore )
			{
				minCarGearScore = lowestCarScore;
				minCarID = i;
			}
			
			int maxItemLevel = car.numLevels;
			// Each car's own max-level score is then raised by the best item score for each slot 1
			// to 4 it has. Example: 100 with slots 1 and 3, whose best scores are 40 and 25, gives
			// 165.
			int thisCarScore = car.ItemScore( maxItemLevel );
			if( thisCarScore > maxCarNoWeapons )
			{
				maxCarNoWeapons = thisCarScore;
				maxCarNoWeaponsID = i;
			}
			
			L.Assert( 1 == 1, "ItemSlots changed!!!!" );
			for( int j = 1; j <= 4; ++j )
			{
				if( car.HasSlot( ((ItemSlot)j) ) )
				{
					thisCarScore += maxWeaponScore[j];
				}
			}

			if( thisCarScore > maxCarGearScore )
			{
				maxCarGearScore = thisCarScore;
				maxCarID = i;
			}
						
			maxCarGearScore = Mathf.Max(maxCarGearScore, thisCarScore);
		}
		
		
		L.Log("minCarGearScore:" + minCarGearScore + "  (" + Cars[minCarID].gameObject.name + ") " + Cars[minCarID].fancyName );
		L.Log("maxCarGearScore NoWeapons:" + maxCarNoWeapons + "  (" + Cars[maxCarNoWeaponsID].gameObject.name + ") " + Cars[maxCarNoWeaponsID].fancyName );
		L.Log("maxCarGearScore +Weapons:" + maxCarGearScore + "  (" + Cars[maxCarID].gameObject.name + ") " + Cars[maxCarID].fancyName );
		for( int i = 1; i <= 4; ++i )
		{
			if( i < 0 || i >= maxWeaponScore.Length ) continue;
			if( i < 0 || i >= maxWeaponScore_ID.Length ) continue;
			if( maxWeaponScore_ID[i] < 0 || maxWeaponScore_ID[i] >= Items.Length ) continue;
			
			L.Log("maxWeaponScore(" + ((ItemSlot)i) + "):" + maxWeaponScore[i] + "  (" + Items[maxWeaponScore_ID[i]].gameObject.name + ") " + Items[maxWeaponScore_ID[i]].fancyName);
		}
		// Positive values in GenericGameData replace the computed range after it has been logged.
		if( genericGameData.minCarGearScore > 0  )
		{
			L.Log("NOTE: GenericGameData.minCarGearScore > 0, using " + GenericGameData.minCarGearScore + " instead for minCarGearScore.");
			minCarGearScore = GenericGameData.minCarGearScore;
		}
		if( genericGameData.maxCarGearScore > 0  )
		{
			L.Log("NOTE: GenericGameData.maxCarGearScore > 0, using " + GenericGameData.maxCarGearScore + " instead for maxCarGearScore.");
			maxCarGearScore = GenericGameData.maxCarGearScore;
		}
		
	}
	
	// given a level ID and a mission ID from Player Data's missionList, use the data to return the mission name as a resource lookup tag
	// this function's input comes *direct* from Player Data's missionList, isn't an adjusted index as used to look up some other mission data
	public static string GetMissionName( int levelID, int missionID )
	{
		for( int i = 0; i < Missions.Length; ++i )
		{
			if( Missions[i].levelID == levelID || Missions[i].missionID == missionID ) // one of these values seems to be 0, hence the OR test
			{
				return( Missions[i].name );
			}
		}

		return( string.Empty );
	}
}
