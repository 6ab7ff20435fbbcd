using UnityEngine;
using Zenmetor.Flurry;

public class Flurry
{
    private const int Version = 6;

    public enum ECardCollection
    {
        FirstCardCollectedIdx = EMainBlockItem.CardCollected0,	//13
        CardCollectedLen = EMainBlockItem.CardCollected6 - EMainBlockItem.CardCollected0 + 1,	//7

        CardType_None = 0,  //must have these exact values
        CardType_Treasure = 1,
        CardType_Weapon = 2,
        CardType_Car = 3,
    }

    public enum EMainBlockItem
    {
        Version,
        MissionNumber,
        PlayerLevel,
        PlayerHealth,
        SoftCurrency,
        HardCurrency,
        CurrentTime,
        MissionTime,
        NumRevives,
        Weapon_Front,
        Weapon_Hood,
        Weapon_Side,
        Weapon_Top,

        CardCollected0,
        CardCollected1,
        CardCollected2,
        CardCollected3,
        CardCollected4,
        CardCollected5,
        CardCollected6,

        UseTiltControls,

        GameDataVersion,

        Char1,
        UShort2,
        Int3,
    }

    //We want to always send a block every time we report a standard flurry event
    private static FlurryBlock.Item[] mainBlockItems = new FlurryBlock.Item[] {
        new FlurryBlock.Item((int)EMainBlockItem.Version,           FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.MissionNumber,     FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.PlayerLevel,       FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.PlayerHealth,      FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.SoftCurrency,      FlurryBlock.Item.EType.Int),
        new FlurryBlock.Item((int)EMainBlockItem.HardCurrency,      FlurryBlock.Item.EType.Int),
        new FlurryBlock.Item((int)EMainBlockItem.CurrentTime,       FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.MissionTime,       FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.NumRevives,        FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.Weapon_Front,      FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.Weapon_Hood,       FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.Weapon_Side,       FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.Weapon_Top,        FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected0,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected1,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected2,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected3,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected4,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected5,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.CardCollected6,    FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.UseTiltControls,   FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.GameDataVersion,   FlurryBlock.Item.EType.Char),

        new FlurryBlock.Item((int)EMainBlockItem.Char1,             FlurryBlock.Item.EType.Char),
        new FlurryBlock.Item((int)EMainBlockItem.UShort2,           FlurryBlock.Item.EType.UShort),
        new FlurryBlock.Item((int)EMainBlockItem.Int3,              FlurryBlock.Item.EType.Int),
    };
    private static FlurryBlock.Manager s_mainBlockManager = null;

    public enum Menu
    {
        Loadout,
        Mission,
        Store,
        Collection,
    }

    public static void Start(string appKey, bool debugLogEnabled, bool reportsOnCloseEnabled, bool reportsOnPauseEnabled)
    {
#if  ((UNITY_ANDROID || UNITY_IOS) && UNITY_EDITOR) || !UNITY_EDITOR  //for app circle
        FlurryAppCircle.SetEnabled(true);
        CFlurry.SetDebugLogEnabled(debugLogEnabled);
        CFlurry.StartSession(appKey);
        CFlurry.SetSessionReportsOnCloseEnabled(reportsOnCloseEnabled);
        CFlurry.SetSessionReportsOnPauseEnabled(reportsOnPauseEnabled);
#endif
    }

    public static void Stop()
    {
#if  ((UNITY_ANDROID || UNITY_IOS) && UNITY_EDITOR) || !UNITY_EDITOR  //for app circle
        CFlurry.StopSession();
#endif
    }

    public static void LogEvent(string type)
    {
        LogEvent(type, 0, 0, null, false);
    }

    public static void LogEvent(string type, int eventValue)
    {
        LogEvent(type, eventValue, 0, null, false);
    }

    public static void LogEvent(string type, int eventValue, int externalReference)
    {
        LogEvent(type, eventValue, externalReference, null, false);
    }

    public static void LogEvent(string type, int eventValue, int externalReference, string stringParam)
    {
        LogEvent(type, eventValue, externalReference, stringParam, false);
    }

    public static void LogEvent(string type, int eventValue, int externalReference, string stringParam, bool alsoSendFlurryBlock)
    {
        string eventString;

        if (alsoSendFlurryBlock)
        {
            GetMainBlockManager().SetExtraBlockData(stringParam);

            if (MissionManagerScript.get_ifExists())
            {
                UpdateBlockItem(EMainBlockItem.MissionTime, (int)MissionManagerScript.get().GetMissionTime());
                UpdateBlockItem(EMainBlockItem.PlayerHealth, CarControl.get() ? (int)CarControl.get().GetHealth() : 0);
            }
            else
            {
                UpdateBlockItem(EMainBlockItem.MissionTime, 0);
                UpdateBlockItem(EMainBlockItem.PlayerHealth, 0);
            }
            UpdateBlockItem(EMainBlockItem.CurrentTime, (int)(Time.realtimeSinceStartup / 60f));	//Mins, just an example. consider mins/hours/...

            eventString = s_mainBlockManager.GetAsString();
        }
        else
        {
            eventString = stringParam != null ? stringParam : string.Empty;
        }

        Debug.Log("AFlurry.LogEvent(" + type + ", " + eventString + ")");
        AStats.Flurry.LogEvent(type, eventString);
    }

    public static void UpdateBlockItem(EMainBlockItem item, int value)
    {
        GetMainBlockManager().UpdateBlockItem((int)item, value);
    }

    public static void ResetMainBlock()
    {
        GetMainBlockManager().ZeroOut();
        UpdateBlockItem(EMainBlockItem.Version, Version);
        UpdateBlockItem(EMainBlockItem.PlayerLevel, Profile.PlayerLevel);
        UpdateBlockItem(EMainBlockItem.SoftCurrency, Profile.SoftCurrency);

        if (GWallet.IsDeviceSupported())
        {
            UpdateBlockItem(EMainBlockItem.HardCurrency, GWalletHelper.GetBalance());
        }
        else
        {
            UpdateBlockItem(EMainBlockItem.HardCurrency, Profile.HardCurrency);
        }

        UpdateBlockItem(EMainBlockItem.CurrentTime, (int)(Time.realtimeSinceStartup));
        UpdateBlockItem(EMainBlockItem.GameDataVersion, GameData.GenericGameData.GameDataVersion);
    }

    public static void AddInMissionCollectedCard(CollectibleData cd)
    {
        ECardCollection cardType = ECardCollection.CardType_None;
        int cardIdx = 0;

        if (cd is TreasureData)
        {
            cardType = ECardCollection.CardType_Treasure;
            cardIdx = GameManagerScript.get().levelParams.missionData.GetMissionAsByte();
        }
        else if (cd is ItemData)
        {
            cardType = ECardCollection.CardType_Weapon;
            cardIdx = (cd as CardData).flurryID;
        }
        else if (cd is CarData)
        {
            cardType = ECardCollection.CardType_Car;
            cardIdx = (cd as CardData).flurryID;
        }

        if (cardType == ECardCollection.CardType_None)
        {
            return;
        }

        if (cardIdx == 0)
        {
            L.LogError("No Collectible idx retrieved from Collectible card.  " + cd.name);
            return;
        }

        int i;
        for (i = 0; i < (int)ECardCollection.CardCollectedLen; ++i)
        {	//find last idx that has data in it
            if (GetMainBlockManager().GetBlockItem((int)ECardCollection.FirstCardCollectedIdx + i) == 0)
            {
                break;  //Found first zero'd out item, fill it in!
            }
        }

        if (i >= (int)ECardCollection.CardCollectedLen)
        {
            L.LogError("More than " + ECardCollection.CardCollectedLen + " cards collected during gameplay!!!");
            return;
        }

        int value = cardIdx;
        value |= (((int)cardType) << 8);
        UpdateBlockItem((EMainBlockItem)((int)ECardCollection.FirstCardCollectedIdx + i), value);
    }

    public static void LogMenuChange(Menu menu)
    {
        string[] menuStrings = System.Enum.GetNames(typeof(Menu));

        LogEvent("Menu_Option_Accessed", (int)menu, 0, menuStrings[(int)menu]);
    }

    private static FlurryBlock.Manager GetMainBlockManager()
    {
        if (s_mainBlockManager == null)
        {
            s_mainBlockManager = new FlurryBlock.Manager(mainBlockItems);
            ResetMainBlock();
        }
        return s_mainBlockManager;
    }
}
