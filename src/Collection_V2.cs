/*
 * Collection screen listing every collectible marked showInCollection in one scroll list, ordered
 * by pack type and then collector's number. The first OnShow builds the entries. Each later show
 * refreshes only the entries whose displayed owned state no longer matches the profile. Tapping an
 * owned entry opens an ItemCard, and later taps reuse that card until its close event clears the
 * reference. Back, whether from the button or from Escape, is routed to
 * FrontEndBars_V2.OnCollection, and an ad is requested on show and hidden on hide.
 */
using System.Collections.Generic;
using UnityEngine;

public class Collection_V2 : FrontEndScreen
{
    public GameObject collectionEntryPrefab;
    public GameObject itemCardPrefab;
    public BriteviaScrollList entryScrollList;
    public GameObject itemCardAnchor;
    public BriteviaTweener tweener;
    public BriteviaText titleText;

    public BriteviaWidget adAnchor;

    public float rotationMin = 0.5f;
    public float rotationMax = 1.0f;

    private ItemCard card;
    private List<CollectionEntry> entries = new List<CollectionEntry>();
    private bool otherWay;
    private bool initialized;

    public override void OnShow()
    {
        if (!initialized)
            Initialize();

        foreach (CollectionEntry entry in entries)
        {
            // Skips entries that never received data.
            if (entry.CollectibleData == null)
                continue;
            bool ownsCollectible = Profile.HasCollectible(entry.CollectibleData.name);

            // An entry is refreshed only when its shown face differs from current ownership, in
            // either direction. SetCardData reads the profile again and switches the face.
            if (!entry.ShownAsCollected && ownsCollectible)
            {
                entry.SetCardData(entry.CollectibleData);
            }
            else if (entry.ShownAsCollected && !ownsCollectible)
            {
                entry.SetCardData(entry.CollectibleData);
            }

        }

        tweener.Go(BriteviaTweener.Position.End);

        // The width argument is the screen width divided by 1.7 and truncated, so 1024 pixels
        // gives 602.
        GWalletHelper.ShowAd("STORE", (int)(Screen.width / 1.7), 0, 83);
    }

    public override void OnHide()
    {
        tweener.Go(BriteviaTweener.Position.Start);
        ScreenManager_V2.Instance.HideAds();
    }

    public override bool IsReady
    {
        get
        {
            // A missing tweener counts as ready.
            if (tweener != null && !tweener.IsDone)
                return false;
            return true;
        }
    }

    public override void OnUpdate()
    {
    }

    void Start()
    {
    }

    public void OnSelectEntry(CollectionEntry entry)
    {
        // Taps are ignored while the list scrolls and on items the list reports as not selectable.
        if (entryScrollList.IsScrolling || !entryScrollList.IsItemSelectable(entry.gameObject))
            return;

        // Unowned entries open no card.
        if (!Profile.HasCollectible(entry.CollectibleData.name))
            return;

        // One card at a time: it is created under itemCardAnchor on the first selection and reused
        // until OnCloseCard clears the reference.
        if (card == null)
        {
            var cardObj = (GameObject)Instantiate(itemCardPrefab);
            cardObj.transform.parent = itemCardAnchor.transform;
            cardObj.transform.localPosition = Vector3.zero;
            card = cardObj.GetComponent<ItemCard>();
            card.OnCloseEvent += OnCloseCard;
        }

        card.SetCardData(entry.CollectibleData, false);
    }

    public void OnCloseCard()
    {
        card = null;
    }

    public void OnBack()
    {
        // Does nothing when no FrontEndBars_V2 exists in the scene.
        var bars = (FrontEndBars_V2)FindObjectOfType(typeof(FrontEndBars_V2));
        if (bars != null)
            bars.OnCollection();
    }

    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            //Only Back out if options and dialogs are not up
            if (GameObject.Find("OptionsDialog(Clone)") == null &&
                GameObject.Find("CollectibleCard(Clone)") == null)
            {
                OnBack();
            }
        }
    }

    private void Initialize()
    {
        // Build collectible list, sorted by collector's number.
        List<CardData> collectibleList = BuildCollectibleList();

        entries.Clear();

        // False until the first displayed entry has taken the title text.
        bool firstEntry = false;
        entryScrollList.Clear();

        // So it doesn't auto select the first item
        var emptyObj = new GameObject("empty_icon");
        entryScrollList.AddObject(emptyObj);

        Vector3 hidden = new Vector3(-5000.0f, 0.0f, 0.0f);
        for (int index = 0; index < collectibleList.Count; ++index)
        {
            // Treasures appear only once owned, while cars and items always appear and show their
            // locked face when unowned.
            var collectible = collectibleList[index];

            // Do not display undiscovered treasures..
            if (GameData.Find<TreasureData>(collectible.name) && !Profile.HasCollectible(collectible.name))
                continue;

            // Instantiate card prefab.
            GameObject entryObj = (GameObject)Instantiate(collectionEntryPrefab);
            entryObj.transform.localPosition = hidden;
            Quaternion entryRotation = entryObj.transform.localRotation;
            // Each entry gets a random tilt between rotationMin and rotationMax degrees, converted
            // to radians and written into the rotation's z component. otherWay flips the sign on
            // every entry, so neighbours lean opposite ways.
            entryRotation.z = Random.Range(rotationMin * Mathf.Deg2Rad, rotationMax * Mathf.Deg2Rad);
            if (otherWay) entryRotation.z = -entryRotation.z;
            otherWay = !otherWay;
            entryObj.transform.localRotation = entryRotation;

            // The title text is reparented to the first displayed entry, keeping its local
            // position and world rotation, so it scrolls with that entry.
            if (!firstEntry)
            {
                Vector3 pos = titleText.transform.localPosition;
                Quaternion rot = titleText.transform.rotation;

                titleText.transform.parent = entryObj.transform;
                titleText.transform.localPosition = pos;
                titleText.transform.rotation = rot;
                firstEntry = true;
            }

            var entry = entryObj.GetComponent<CollectionEntry>();

            // Initialize the card
            entry.SetCardData((CollectibleData)collectible);
            entry.SetSelectHandler(gameObject, "OnSelectEntry");

            entries.Add(entry);
            entryScrollList.AddObject(entryObj);
            // Reframes when the index is 0, 5, 10 and so on. Skipped treasures still advance the
            // index, and one more reframe follows the loop.
            if (index % 5 == 0) entryScrollList.Reframe();
        }

        entryScrollList.Reframe();

        initialized = true;
    }

    /// <summary>
    /// Joins cars, items and treasures in that order, then drops every entry not flagged
    /// showInCollection.
    /// </summary>
    public static List<CardData> AllCollectibles()
    {
        var collectibleList = new List<CardData>();
        collectibleList.AddRange(GameData.Cars);
        collectibleList.AddRange(GameData.Items);
        collectibleList.AddRange(GameData.Treasures);
        collectibleList.RemoveAll(rhs => !rhs.showInCollection);

        return collectibleList;
    }

    private static List<CardData> BuildCollectibleList()
    {
        var collectibleList = AllCollectibles();

        // Sort by collector's number.
        collectibleList.Sort((CardData lhs, CardData rhs) =>
        {
            // The lower pack type comes first, and within a pack the lower collector's number
            // comes first. For example, numbers 3 and 7 in the same pack give -4, so 3 sorts
            // ahead.
            if (lhs.packType == rhs.packType)
                return (lhs.collectorsNumber - rhs.collectorsNumber);

            return (lhs.packType - rhs.packType);
        });

        return collectibleList;
    }
}
