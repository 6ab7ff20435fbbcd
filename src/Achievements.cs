using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class Achievements
{
    #region Debug
    private static DebugOptionBool debugAchievementsReset = new DebugOptionBool("Achievements/Reset", false, delegate(bool value, DebugOptionBool opt)
    {
        Reset();
    });
    #endregion

    public enum ID
    {
        EquipFirstWeapon,
        CompleteTutorial,

        CompleteChapter1,
        CompleteChapter2,
        CompleteChapter3,
        CompleteChapter4,
        CompleteChapter5,
        CompleteChapter6,

        ReachLevel5,
        ReachLevel10,
        ReachLevel20,
        ReachLevel30,
        ReachLevel40,
        ReachLevel50,

        GearScore500,
        GearScore1000,
        GearScore2000,

        MaxLevelVehicle,
        MaxLevelWeapon,
        MaxLevelLegendary,

        CompleteMissionWithRevive,

        UnlockUncommon,
        UnlockRare,
        UnlockEpic,
        UnlockLegendary,

        Defeat50Zombies,
        Defeat100Zombies,
        Defeat500Zombies,
        Defeat1000Zombies,
        Defeat5000Zombies,
        Defeat10000Zombies,
        Defeat53597Zombies,

        Defeat500Walkers,
        Defeat500Crawlers,
        Defeat500Goobers,
        Defeat500Runners,
        Defeat500Chuckers,
        Defeat500Bruisers,

        Defeat1000WithPowerslides,
        Defeat10WithOnePowerslide,

        Zombo100,

        Complete6_1_Unequipped,
        DefeatABoss,
        DefeatBothBossesTwice,

        FullyEquipVehicle,

        Defeat2000WithMissiles,

        Defeat500Attached,
        Defeat300WithLightVehicle,

        Discover2HiddenCratesInMission,
        Discover10HiddenCrates,
        Discover40HiddenCrates,

        Open7DailyBoostPacksInARow,

        CompleteCoreCollection,

        EquipAPBWithWeapon2x,
        EnableCurrency2xAndWeapon2x,
    }

    public static void SocialLogin()
    {
        if (!loginDone)
        {
            loginDone = true;
        }
    }

    static Dictionary<string, double> stored = new Dictionary<string, double>();
    static bool loginDone = false;

    /// <summary>
    /// ONLY TO BE USED FOR DEBUGGING.  This is a game center only feature.
    /// </summary>
    public static void Reset()
    {
    }

    public static void Show()
    {
#if UNITY_IOS
        debugAchievementsReset.Get();
#endif
    }

    //this is damn ugly
    static string GetIDString(Achievements.ID idEnum)
    {
        string str = string.Empty;
		switch( idEnum )
        {
            case ID.EquipFirstWeapon: str = "CARSZOMBIES_ACHIEVE_MY_BOOMSTICK"; break;
            case ID.CompleteChapter1: str = "CARSZOMBIES_ACHIEVE_HOUSE_CLEANING"; break;
            case ID.CompleteChapter2: str = "CARSZOMBIES_ACHIEVE_STREET_SWEEPER"; break;
            case ID.CompleteChapter3: str = "CARSZOMBIES_ACHIEVE_HARBOR_CLEANUP"; break;
            case ID.CompleteChapter4: str = "CARSZOMBIES_ACHIEVE_NEIGHBORHOOD_WATCH"; break;
            case ID.CompleteChapter5: str = "CARSZOMBIES_ACHIEVE_DOWNTOWN_DOMINATOR"; break;
            case ID.CompleteChapter6: str = "CARSZOMBIES_ACHIEVE_UNSTOPPABLE"; break;
            case ID.ReachLevel5: str = "CARSZOMBIES_ACHIEVE_TRAINING_WHEELS"; break;
            case ID.ReachLevel10: str = "CARSZOMBIES_ACHIEVE_LEARNERS_PERMIT"; break;
            case ID.ReachLevel20: str = "CARSZOMBIES_ACHIEVE_SUNDAY_DRIVER"; break;
            case ID.ReachLevel30: str = "CARSZOMBIES_ACHIEVE_SPEED_DEMON"; break;
            case ID.ReachLevel40: str = "CARSZOMBIES_ACHIEVE_RALLY_RACER"; break;
            case ID.ReachLevel50: str = "CARSZOMBIES_ACHIEVE_HAIL_KING_BABY"; break;
            case ID.GearScore500: str = "CARSZOMBIES_ACHIEVE_BUCKET_OF_BOLTS"; break;
            case ID.GearScore1000: str = "CARSZOMBIES_ACHIEVE_PAIN_TRAIN"; break;
            case ID.GearScore2000: str = "CARSZOMBIES_ACHIEVE_DEATH_MACHINE"; break;
            case ID.MaxLevelVehicle: str = "CARSZOMBIES_ACHIEVE_PIMPED_RIDE"; break;
            case ID.MaxLevelWeapon: str = "CARSZOMBIES_ACHIEVE_LOCK_LOAD"; break;
            case ID.MaxLevelLegendary: str = "CARSZOMBIES_ACHIEVE_BEST_OF_BEST"; break;
            case ID.UnlockRare: str = "CARSZOMBIES_ACHIEVE_SUPERIOR_TECH"; break;
            case ID.UnlockEpic: str = "CARSZOMBIES_ACHIEVE_SHOP_SMART"; break;
            case ID.UnlockLegendary: str = "CARSZOMBIES_ACHIEVE_LEGENDARY"; break;
            case ID.Defeat500Walkers: str = "CARSZOMBIES_ACHIEVE_WALKER_STALKER"; break;
            case ID.Defeat500Goobers: str = "CARSZOMBIES_ACHIEVE_GOOBER_LUBER"; break;
            case ID.Defeat500Crawlers: str = "CARSZOMBIES_ACHIEVE_CRAWLER_BRAWLER"; break;
            case ID.Defeat500Runners: str = "CARSZOMBIES_ACHIEVE_RUNNER_GUNNER"; break;
            case ID.Defeat500Chuckers: str = "CARSZOMBIES_ACHIEVE_CHUCKER_PLUCKER"; break;
            case ID.Defeat500Bruisers: str = "CARSZOMBIES_ACHIEVE_BRUISER_CRUISER"; break;
            case ID.Defeat1000Zombies: str = "CARSZOMBIES_ACHIEVE_ZOMBIE_MASSACRE"; break;
            case ID.Defeat5000Zombies: str = "CARSZOMBIES_ACHIEVE_THRONE_BONES"; break;
            case ID.Defeat10000Zombies: str = "CARSZOMBIES_ACHIEVE_SEA_OF_SKULLS"; break;
            case ID.Defeat53597Zombies: str = "CARSZOMBIES_ACHIEVE_GENOCIDE_HARDEST"; break;
            case ID.Defeat1000WithPowerslides: str = "CARSZOMBIES_ACHIEVE_SPLATTER_MASTER"; break;
            case ID.Defeat10WithOnePowerslide: str = "CARSZOMBIES_ACHIEVE_SKILL_SHOT"; break;
            case ID.Zombo100: str = "CARSZOMBIES_ACHIEVE_ZOMBO_COMMANDER"; break;
            case ID.DefeatABoss: str = "CARSZOMBIES_ACHIEVE_TITAN_SLAYER"; break;
            case ID.DefeatBothBossesTwice: str = "CARSZOMBIES_ACHIEVE_MASTER_HUNTER"; break;
            case ID.FullyEquipVehicle: str = "CARSZOMBIES_ACHIEVE_TRICKED_OUT"; break;
            case ID.Defeat2000WithMissiles: str = "CARSZOMBIES_ACHIEVE_FIRE_AND_FORGET"; break;
            case ID.Defeat500Attached: str = "CARSZOMBIES_ACHIEVE_CANT_TOUCH_THIS"; break;
            case ID.Defeat300WithLightVehicle: str = "CARSZOMBIES_ACHIEVE_MINI_SPREE"; break;
            case ID.Discover2HiddenCratesInMission: str = "CARSZOMBIES_ACHIEVE_EAGLE_EYES"; break;
            case ID.Discover10HiddenCrates: str = "CARSZOMBIES_ACHIEVE_JUNIOR_SEEKER"; break;
            case ID.Discover40HiddenCrates: str = "CARSZOMBIES_ACHIEVE_VETERAN_SEEKER"; break;
            case ID.Open7DailyBoostPacksInARow: str = "CARSZOMBIES_ACHIEVE_COMMITTED"; break;
            case ID.CompleteCoreCollection: str = "CARSZOMBIES_ACHIEVE_ELITE_COLLECTOR"; break;
            case ID.Complete6_1_Unequipped: str = "CARSZOMBIES_ACHIEVE_NAKED_STEEL"; break;
            case ID.CompleteMissionWithRevive: str = "CARSZOMBIES_ACHIEVE_GOT_RED_ON_YOU"; break;
            case ID.EquipAPBWithWeapon2x: str = "CARSZOMBIES_ACHIEVE_WHAT_MEAN"; break;
            case ID.EnableCurrency2xAndWeapon2x: str = "CARSZOMBIES_ACHIEVE_DOUBLE_DOUBLE_ANIMAL"; break;
        }
        return str;
    }

    public static void Complete(Achievements.ID idEnum)
    {
        Complete(idEnum, 100.0);
    }

    public static  bool IsComplete(Achievements.ID idEnum)
    {
		string id = GetIDString(idEnum);
		double percent;
        if (!string.IsNullOrEmpty(id) && stored.TryGetValue(id, out percent))
        {
            return (percent >= 100.0);
        }

        return false;
    }

    public static void Complete(Achievements.ID idEnum, double percentage)
    {
#if UNITY_IOS
        string id = GetIDString(idEnum);
        if (string.IsNullOrEmpty(id))
        {
            Debug.LogError("Error achievement ! " + idEnum);
            return;
        }

        double oldPercent = 0.0;
        bool foundIt = stored.TryGetValue(id, out oldPercent);

        if (!foundIt || oldPercent <= percentage)
        {
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
            Social.ReportProgress(id, percentage, ProcessReport);

            stored[id] = percentage;
        }
#endif
    }

    static void ProcessResetAllAchievements(bool success)
    {
        Debug.Log("Game Center Reset all Achievements: success=" + success);
    }

    static void ProcessAuthenticate(bool success)
    {
        Debug.Log(string.Format("Social.localUser.Authenticate: success={0}, id={1}", success.ToString(), Social.localUser.id));

#if UNITY_IOS
        if (success)
        {
            Social.LoadAchievements(ProcessLoadedAchievements);
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
        }
#endif
    }

    static void ProcessLoadedAchievements(IAchievement[] achievements)
    {
#if UNITY_IOS
        if (achievements.Length == 0)
        {
            Debug.Log("Error: no achievements found");
        }        
        else
        {
            Debug.Log("Got " + achievements.Length + " achievements");

            foreach (IAchievement a in achievements)
            {
                stored.Add(a.id, a.percentCompleted);
            }
        }
#endif
    }

    static void ProcessReport(bool success)
    {
        Debug.Log("Achievement Report success = " + success);
    }

}
