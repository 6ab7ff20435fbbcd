/*
 * Decides and spawns loot drops through static state shared across a mission. Setup fills a
 * category-to-prefab map from the Resources asset Tunables/PickupData and resets per-mission
 * totals. It does nothing on later calls until Clear writes the debug loot log and drops the map.
 * For a zombie kill, a power-up roll comes first, with a chance that grows after each miss; the
 * zombie's loot table is rolled only if no power-up drops. Other spawners roll a named or given
 * table several times. Spawn maps each item to a category, sends health and currency to orb
 * spawners, and instantiates prefabs for the rest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class PickupManager
{
    /// <summary>
    /// Null until Setup. Spawn reads it, so Setup must run before any drop.
    /// </summary>
    private static Dictionary<Pickup.Category, GameObject> pickups;
    private static GenericGameData.PowerUp nextPowerUp;
    /// <summary>
    /// Passed to zombie loot table rolls. Setup resets it to 1, and each card drop multiplies it.
    /// </summary>
    private static float rollScaler = 1.0f;
    /// <summary>
    /// Scales the power-up chance. Each power-up drop lowers it, and it is kept within 0..1.
    /// </summary>
    private static float powerUpDropDecay = 1.0f;
    private static List<String> zombieDropList = null;
    private static String missionName = String.Empty;
    private static int totalSoftCurrency = 0;
    private static DebugOptionBool logLoot = new DebugOptionBool("Debug/Log Mission Loot",false);
    /// <summary>
    /// Percent chance for the next power-up roll. It is zeroed when a new power-up is chosen and
    /// raised on misses.
    /// </summary>
    private static float nextPowerUpPercentChance = 0.0f;


    public static void Setup()
    {
        if (pickups != null)
        {
            return;
        }
        pickups = new Dictionary<Pickup.Category, GameObject>();
        GameObject data = Resources.Load("Tunables/PickupData") as GameObject;
        if (data != null)
        {
            int nn = data.transform.childCount;
            for (int n = 0; n < nn; ++n)
            {
                GameObject child = data.transform.GetChild(n).gameObject;
                Pickup pickup = child.GetComponent<Pickup>();
                if (pickup != null)
                {
                    // Dictionary.Add throws on a repeated key, so each category may appear on only
                    // one child.
                    pickups.Add(pickup.category, child);
                }
            }
        }
        zombieDropList = new List<string>();
        missionName = MissionManagerScript.get().GetMissionName();
        totalSoftCurrency = 0;
        rollScaler = 1.0f;
    }

    public static void Clear()
    {
        SaveLootLog();
        pickups = null;
    }

    public static void SetNextPowerUp()
    {
        nextPowerUpPercentChance = 0.0f;
        if (GameData.GenericGameData.disablePowerUps)
        {
            nextPowerUp = null;
            return;
        }
        // Weighted pick. With odds 1 and 3 the sum is 4 and the roll lies in [0,4). After
        // subtracting 1, the remainder 3 is at most the roll only when the roll is 3 or more, so
        // the first is picked a quarter of the time and the second otherwise. An empty array
        // leaves nextPowerUp unchanged.
        GenericGameData.PowerUp[] powerups = GameData.GenericGameData.powerUps;
        Single sum = 0;
        foreach (GenericGameData.PowerUp pUpRoll in powerups)
        {
           sum += pUpRoll.GetAdjustedProportionalOdds();
        }
        Single roll = UnityEngine.Random.Range(0f, sum);
        foreach (GenericGameData.PowerUp pUpCheck in powerups)
        {
            sum -= pUpCheck.GetAdjustedProportionalOdds();
            if (sum <= roll)
            {
                nextPowerUp = pUpCheck;
                return;
            }
        }
    }

    private static bool IsPowerUpAllowed()
    {
        if (nextPowerUp == null)
            return false;
        if (Pickup.ExistingPowerUp != null)
            return false;
        if (CarControl.get() != null && CarControl.get().IsPowerUpInProgress())
            return false;
        return true;
    }

    private static CollectibleData MaybeSpawnPowerUp()
    {
        if (IsPowerUpAllowed() &&
            UnityEngine.Random.Range(0.0f, 100.0f) < nextPowerUpPercentChance * (powerUpDropDecay))
        {
            PowerUpData data = nextPowerUp.type;
            // Choosing the next power-up also resets its chance to 0.
            SetNextPowerUp();
            powerUpDropDecay = powerUpDropDecay - GameData.GenericGameData.powerupDropDecayRate;
            powerUpDropDecay = UnityEngine.Mathf.Clamp(powerUpDropDecay, 0, 1);
            return data;
        }
        else if (nextPowerUp != null)
        { //Didn't get the roll
            // The miss increment is indexed by the player's level for that power-up type. It is
            // added only when a car exists with no power-up running, and that includes misses
            // where IsPowerUpAllowed was false.
            int level = Profile.GetPowerUpLevel(nextPowerUp.type.type);
            if (CarControl.get() != null && !CarControl.get().IsPowerUpInProgress()) {
                nextPowerUpPercentChance += nextPowerUp.percentGainPerFailure[level];
            }
        }
        return null;
    }

    private static void LogLoot(string characterName, string itemName)
    {
        if (!logLoot)
        {
            return;
        }
        zombieDropList.Add(characterName + ", " + itemName);
    }

    private static void LogLoot(GameObject spawner, CollectibleData item)
    {
        // The logged name falls back from character type to GameObject name to <Unknown>.
        string nameString = "<Unknown>";
        if (spawner != null)
        {
            Character chariterComp = spawner.GetComponent<Character>();
            if (chariterComp != null)
            {
                nameString = chariterComp.GetCharacterType().ToString();
            }
            else
            {
                nameString = spawner.name;
            }
        }
        LogLoot(nameString, item.name);
    }

    private static void SaveLootLog()
    {
        if (!logLoot)
        {
            return;
        }
        // A relative file name, so the file lands in the process's working directory. It holds one
        // line per logged drop, followed by the currency total.
        string fileName = "ZombieLootLog_" + missionName + "_" + GenUtil.DateStamp + "_" + GenUtil.TimeStamp + ".txt";
        FileStream fStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        StreamWriter writer = new StreamWriter(fStream);
        foreach(string s in zombieDropList)
        {
            writer.WriteLine(s);
        }
        writer.WriteLine(String.Format("Total soft currency: {0}", totalSoftCurrency));
        writer.Close();
        fStream.Close();
    }

    public static List<GameObject> MaybeSpawn(GameObject spawner)
    {
        List<GameObject> arr = null;
	    ZombieBase zombie = spawner.GetComponent<ZombieBase>();
	    if (zombie != null)
        {
            ZombieLootTable lootTable = GameData.FindZombieLootTable(spawner);
            if (lootTable == null)
                return null;
             // The level is passed to Spawn so health pickups scale with it.
             int level = (int) GenericGameData.GearScoreToEnemyLevel(zombie.gearScore);
             CollectibleData item = MaybeSpawnPowerUp();
             if (item == null)
             {
                 item = lootTable.Roll(rollScaler);
                 // A card is discarded when HasMaxCards holds, leaving this kill with no drop.
                 if (item != null && item as CardData && HasMaxCards())
                     item = null;
             }

            if (item != null) {
                GameObject pickup = Spawn(zombie.transform.position, item, level);
                // Spawn returns null for health and currency, so those drops are neither listed
                // nor logged here; Spawn logs them itself.
                if (pickup)
                {
                    int missionNumber = 0;
                    if (GameManagerScript.get().levelParams != null && GameManagerScript.get().levelParams.missionData != null)
                    {
                        missionNumber = GameManagerScript.get().levelParams.missionData.GetMissionAsInt();
                    }
                    if (item as CardData)
                    {
                        Flurry.LogEvent("Loot_Dropped", (int)item.rarity, missionNumber, item.name);
                    }
                    if (arr == null)
                        arr = new List<GameObject>();
                    arr.Add(pickup);
                    if (item as CardData)
                    {
                        Debug.Log(item.name + " dropped; scaling loot rate");
                        // Each card multiplies rollScaler by Loot_rollScaler: with 0.8, two cards
                        // leave it at 0.64.
                        rollScaler *= GameData.GenericGameData.Loot_rollScaler;
                    }
					
					LogLoot(spawner, item);
				}
            }
        }
        return arr;
    }

    public static List<GameObject> MaybeSpawn(GameObject spawner, string table, int rolls)
    {
        List<GameObject> arr = null;
        LootTable lootTable = GameData.FindLootTable(table);
        if (lootTable != null)
        {
            arr = MaybeSpawn(spawner, lootTable, rolls);
        }
        return arr;
    }

    private static bool HasMaxCards()
    {
        // Cards are capped once the inventory holds 64 entries or 6 cards are already waiting in
        // loot or in progress.
        return Profile.Inventory.Count >= 64 ||
               Profile.NumCardsInLoot + Pickup.NumCardsInProgress >= 6;
    }

    public static List<GameObject> MaybeSpawn(GameObject spawner, LootTable table, int rolls)
    {
        // Returns null when pickup spawning is switched off or no table is given.
        if (!GameManagerScript.s_spawnPickups || !table)
        {
            return null;
        }             
        List<GameObject> arr = null;
        int CardsFound = 0;
        CollectibleData[] items = table.Roll(rolls);
        foreach(CollectibleData item in items)
        {
            if (item != null)
            {
                GameObject pickup;
                if (item as CardData && HasMaxCards())
                    pickup = null;
                else
                    pickup = Spawn(spawner.transform.position, item, -1);
                if (pickup)
                {
                    if (arr == null)
                        arr = new List<GameObject>();
                    arr.Add(pickup);
                    if (item as CardData)
                        ++CardsFound;
                }
                // Every non-null rolled item is logged, including capped cards that were not
                // spawned.
                LogLoot(spawner, item);
            }
        }
        return arr;
    }

    private static Pickup.Category FindCategory(CollectibleData data)
    {
        // Matching uses the exact runtime type, so subclasses of these data types map to None.
        // Buffs other than health and energy, and power-up types not listed, also map to None.
        Type type = data.GetType();
        if(type == typeof(TrinketData))
           return Pickup.Category.Trinket;
        else if(type == typeof(TreasureData))
          return  Pickup.Category.Treasure;
        else if (type == typeof(ItemData))
            return Pickup.Category.Item;
        else if (type == typeof(CarData))
            return Pickup.Category.Car;
        else if(type == typeof(BuffData))
        {
			BuffData buff = (data as BuffData);
		    if (buff.buff == Buff.Health)
            {
                return Pickup.Category.Health;
            }
            else if (buff.buff == Buff.Energy)
            {
                return Pickup.Category.Energy;
            } 
        }
        else if (type == typeof(PowerUpData))
        {
            PowerUpData powUp = ((PowerUpData)data);
            switch(powUp.type)
            {
                case PowerUpData.Type.Invulnerability:
                    return Pickup.Category.Invulnerability;
                case PowerUpData.Type.DamageX:
                    return Pickup.Category.QuadDamage;
                case PowerUpData.Type.NoSleepForTheWicked:
                    return Pickup.Category.NoSleep;
            }
        }
         return Pickup.Category.None;
    }

    private static GameObject Spawn(Vector3 position, CollectibleData data, int zombieLevel)
    {
        GameObject cre = null;
        // let health/energy pickups scale based on the zombie's level
        Pickup.Category cat = FindCategory(data);
        float mult = 1.0f;
        // 0 level based zombies.
           if (zombieLevel != -1) {
               // At level 5 with enemyLevelMax 10, mult is 1.5, so a 20-point health buff spawns
               // an orb worth 30.
               mult = 1.0f + (float)zombieLevel / (float)GameData.GenericGameData.enemyLevelMax;
           }

        if ( cat == Pickup.Category.Health )
        {
            float amt = (data as BuffData).amount * mult;
            HealthOrb.Spawn (position, (int)amt);
			LogLoot(String.Format("LV{0}_Zombie",zombieLevel), "Health");
            return null;
        }
        else if (cat == Pickup.Category.Trinket)
        {
            TrinketData trinketData = (data as TrinketData);
            // The level is written into the passed item data itself before the money orb reads it.
            trinketData.level = zombieLevel;
            MoneyOrb.Spawn(position, trinketData);
			LogLoot(String.Format("LV{0}_Zombie",zombieLevel), "Currency (" + trinketData.CurrencyValue + ")");	
			totalSoftCurrency += trinketData.CurrencyValue;
            return null;
        }

        GameObject prefab = null;
        // Categories with no prefab in the map, None included, spawn nothing and return null.
        if (pickups.TryGetValue(cat, out prefab))
        {
            cre = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity) as GameObject;
            if (cre != null)
            {
                if (!PerfManagerScript.s_enableParticles)
                {
                    PerfManagerScript.EnableParticlesOnGob(cre, false);
                }
                Pickup pu = cre.GetComponent<Pickup>();
                if (pu != null)
                {
                    pu.CollectibleData = data;
                }
            }
        }
        return cre;
    }
}
