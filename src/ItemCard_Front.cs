/*
 * Fills the front side of a card: name, icon, level and XP meter, gear score, rarity frame, pack
 * number, and a marker comparing the item with what the current car has equipped. Treasure cards
 * hide their level, score and related widgets. A copy of the last card is kept, so UpdateCardData
 * can tell a level-up from an XP gain and either snap or ease the meter.
 */
using UnityEngine;
using System;

public class ItemCard_Front : MonoBehaviour 
{
    public BriteviaText itemNameText;
    public BriteviaText itemLevel;
    public BriteviaMeter itemUpgradeMeter;
    public BriteviaSprite itemIcon;
    public BriteviaText itemScore;
    public BriteviaSprite comparisonIcon;

    public Texture2D compareEqualTexture;
    public Texture2D compareBetterTexture;
    public Texture2D compareWorseTexture;
    public BriteviaMeter_Easer itemUpgradeEaser;

    public BriteviaWidget levelParent;
    public BriteviaWidget moreParent;
    public BriteviaWidget scoreParent;

    public ItemCard_StatBlock statBlock;
    public ItemCard_ItemSlots itemSlots;
    public LocalizedString maxLevelString;

    public Texture2D[] rarityTextures = new Texture2D[System.Enum.GetNames(typeof(Rarity)).Length];
    public BriteviaWidget packParent;
    public BriteviaSprite packIcon;
    public BriteviaText packNumberText;


    public BriteviaFrame rarityFrame;
    public BriteviaText rarityText;

    private Inventory.Card currentCard;

    public BriteviaMeter_Easer LevelEaser { get { return itemUpgradeEaser; } }
    public BriteviaMeter LevelMeter { get { return itemUpgradeMeter; } }
    /// <summary>
    /// Write-only shortcuts that set the level text and the marked-up score text directly.
    /// </summary>
    public int Level { set { itemLevel.Text = value.ToString(); } }
    public int GearScore { set { MakeSexyItemScore(value); } }

    /// <summary>
    /// Wraps the number in BriteviaText color markup.
    /// </summary>
    void MakeSexyItemScore(int newValue)
    {
		itemScore.Text =  "<C=Power#>" + newValue.ToString() + "<C/>";
    }

    Action onFlip;
    public void OnFlip()
    {
        if (onFlip != null) onFlip();
    }
    public void AddFlip(Action flipAction)
    {
        onFlip += flipAction;
    }

    // Story character page should pass the card data like this.
    public void SetCardData(Inventory.Card data)
    {
        SetCardData(data, true);
    }

    /// <summary>
    /// A null card clears the stored copy and changes no widgets. A name with no collectible data
    /// stores the copy but leaves the display as it was.
    /// </summary>
    public void SetCardData(Inventory.Card card, bool showComparison)
    {
        if (card == null)
        {
            currentCard = null;
            return;
        }
        // A copy is stored, so UpdateCardData compares against the state at this moment.
        currentCard = card.Copy();

        var data = GameData.Find<CollectibleData>(card.Name);
        if (data == null)
        {
            return;
        }
        SetName(data.fancyName, data.fancyNameLocalized);
        UpdateLevelAndXP(card);
        itemIcon.Texture = (Texture2D)data.iconTransparent;
        UpdateGearScore(card, showComparison);
        
        // True when no TreasureData exists under this name. Score, "more" and level widgets are
        // then shown and enabled only for non-treasures.
        bool notTreasure = !GameData.Find<TreasureData>(data.name);
        SetParentEnabled(scoreParent, notTreasure);
        SetParentEnabled(moreParent, notTreasure);
        SetParentEnabled(levelParent, notTreasure);
        if (statBlock != null)
        {
            statBlock.SetCardData(card, showComparison);
        }

        if (itemSlots != null)
        {
            itemSlots.SetCardData(card);
        }
        UpdatePack(card);

        UpdateRarity( data.rarity );

    }

    // Collection page needs to be able to set the collectible data itself.  Only the front should
    // show up this way
    public void SetCardData(CollectibleData collectibleData)
    {
        SetCardData(collectibleData, true);
    }

    public void SetCardData(CollectibleData collectibleData, bool showComparison)
    {
        SetCardData(new Inventory.Card(collectibleData.name, Inventory.InvalidGuid), showComparison);
        
    }

    /// <summary>
    /// Relies on a card stored by SetCardData, since it reads currentCard.Level. On a level change,
    /// the number and meter are set directly; otherwise the meter eases toward the new XP fraction.
    /// </summary>
    public void UpdateCardData(Inventory.Card card)
    {
        if (card == null)
        {
            currentCard = null;
            return;
        }
        if (currentCard.Level != card.Level)
        {
            itemLevel.Text = card.Level.ToString();
            itemUpgradeMeter.Value = GetMeterValue(card);
        }
        else
        {
            itemUpgradeEaser.EaseTo(GetMeterValue(card));
        }
        currentCard = card.Copy();
    }

    private void UpdateLevelAndXP(Inventory.Card card)
    {
        if (itemLevel != null && itemUpgradeMeter != null)
        {
            if (card.IsTreasure)
            {
                itemLevel.SetVisible(false);
                itemUpgradeMeter.SetVisible(false);
            }
            else
            {
                itemLevel.SetVisible(true);
                itemUpgradeMeter.SetVisible(true);
                itemLevel.Text = card.Level.ToString();
                itemUpgradeMeter.Value = GetMeterValue(card);
                // At max level, the number is replaced by maxLevelString and the meter is full.
                if (card.Level == card.MaxLevel)
                {
                    itemLevel.Text = maxLevelString;
                }
            }
        }
    }
    private void UpdateGearScore(Inventory.Card card, bool showComparison)
    {
        if (card.IsTreasure)
        {
            scoreParent.SetVisible(false);
        }
        
        // The score text is written even for treasures, whose scoreParent is hidden. When
        // LoadoutIcon.s_showCardGuid is set, the Guid replaces the score.
        MakeSexyItemScore(card.GearScore);
        if (LoadoutIcon.s_showCardGuid)
        {
            MakeSexyItemScore(card.Guid);
        }
        if (showComparison)
        {
            SetComparisonMarker(CompareData(card.CollectibleData));
        }
        else if (comparisonIcon != null)
        {
            comparisonIcon.Visible = false;
        }
    }

    /// <summary>
    /// The texture is chosen by the rarity's integer value. The text is looked up by key, for
    /// example Rarity.Treasure hides it, and other values look up "ItemCard_Rarity_" plus the enum
    /// name.
    /// </summary>
    private void UpdateRarity(Rarity r)
    {
        if (rarityFrame != null)
            rarityFrame.Texture = rarityTextures[(int)r];
        if (rarityText != null)
        {
            if (r == Rarity.Treasure)
            {
                rarityText.SetVisible(false);
            }
            else
            {
                rarityText.SetVisible(true);
                var rarityString = "ItemCard_Rarity_" + r.ToString();
                rarityText.Text = BriteviaCore.FindString(rarityString, true);
            }
        }
    }
    private void UpdatePack(Inventory.Card card)
    {
        if (card == null || card.CardData == null)
        {
            return;
        }
        if (card.CardData.packType == CardData.PackType.None)
        {
            packParent.SetVisible(false);
        }
        else
        {
            packParent.SetVisible(true);
            packIcon.Texture = GameData.ItemCardData.PackIcon(card);
            // Shown as collector number over total, e.g. "3 / 12".
            packNumberText.Text = string.Format("{0} / {1}", card.CardData.collectorsNumber, GameData.ItemCardData.TotalNumber(card));
        }
    }
    /// <summary>
    /// Hides the widget and also disables it when it is not shown.
    /// </summary>
    private void SetParentEnabled(BriteviaWidget parent, bool enabled)
    {
        if (parent != null)
        {
            parent.SetVisible(enabled);
            parent.Enabled = enabled;
        }
    }
    /// <summary>
    /// Returns the fill fraction of the XP bar. A card with XP 30 and LevelUpXP 120 gives 0.25.
    /// Zero XP, or a zero LevelUpXP, gives 0 without dividing.
    /// </summary>
    private float GetMeterValue(Inventory.Card card)
    {
        // Max level and hence no 
        // More XP needed, always full bar
        if (card.Level == card.MaxLevel)
        {
            return 1.0f;
        }
        if (card.LevelUpXP == 0 || card.XP == 0)
        {
            return 0.0f;
        }
        return (float)card.XP / (float)card.LevelUpXP;
     
     
    }
    private void SetName(string name, bool localized)
    {
        itemNameText.SetLocText(name, localized);
    }

    /// <summary>
    /// Zero picks the equal texture, a negative value the worse texture, and a positive value the
    /// better texture.
    /// </summary>
    void SetComparisonMarker(int comparison)
    {
        if (comparisonIcon == null)
            return;
        comparisonIcon.Visible = true;
        if(comparison == 0)
        {
            comparisonIcon.Texture = compareEqualTexture;
        }
        else if(comparison < 0)
        {
			comparisonIcon.Texture = compareWorseTexture;
        }
        else
        {
			comparisonIcon.Texture = compareBetterTexture;
        }
        
    }

    /// <summary>
    /// Items compare against the item equipped in the same slot on the current car, and cars
    /// against the current car. Null data reaches the two-argument overload and yields 0.
    /// </summary>
    int CompareData(CollectibleData newCollectibleData)
    {
        if( newCollectibleData == null )
		{
        	return(CompareData(null, newCollectibleData));
		}
        if (newCollectibleData is ItemData)
        {
            return CompareData((ItemData)newCollectibleData);
        }
        else if (newCollectibleData is CarData)
        {
            return CompareData((CarData)newCollectibleData);
        }
        return 0; // treasure don't compare for now.
    }
    
    int CompareData(ItemData newItemData)
    {
        var equippedData = Profile.Inventory.GetEquippedItem(Profile.CurrentCar, newItemData.itemSlot);
        if (equippedData == null)
        {
            // Nothing there so this is the new guy.
            return 1;
        }
        var currentItemData = GameData.Find<CollectibleData>(equippedData.Name);

        return CompareData(currentItemData, newItemData);

    }
    int CompareData(CarData newCarData)
    {

        var equippedData = Profile.Inventory.GetCarAt(Profile.CurrentCar);
        if (equippedData == null)
        {
            // Nothing there so this is the new guy.
            return 1;
        }
       string carName = equippedData.Name;
       CarData currentCarData = GameData.Find<CarData>(carName);

        return CompareData(currentCarData, newCarData);

    }

    /// <summary>
    /// Positive means the new data scores higher at level 1. New 120 against equipped 100 gives 20,
    /// which shows as better. With nothing equipped, the new score itself is returned.
    /// </summary>
    int CompareData(CollectibleData equippedData, CollectibleData newData)
    {
        if (equippedData == null)
        {
            if(newData == null)
            {
                return 0;
            }
            return (newData.ItemScore(1)); // first time this type is available.
        }
        else
        {
            return (newData.ItemScore(1) -  equippedData.ItemScore(1));
        }
    }
}
