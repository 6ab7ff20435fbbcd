/*
 * Fills the back side of a card with the item's display name and its stat block. Flip requests are
 * passed to every handler added through AddFlip.
 */
using UnityEngine;
using System;


public class ItemCard_Back : MonoBehaviour 
{
    public BriteviaText itemNameText;
    public ItemCard_StatBlock statBlock;

    Action onFlip;
    public void OnFlip()
    {
        if (onFlip != null) onFlip();
    }
    /// <summary>
    /// Handlers accumulate with +=, and each added one runs on every flip.
    /// </summary>
    public void AddFlip(Action flipAction)
    {
        onFlip += flipAction;
    }

    public void SetCardData(Inventory.Card card)
    {
        SetCardData(card, true);
    }

    public void SetCardData(Inventory.Card card, bool showComparison)
    {

        if (itemNameText != null)
        {
            // The name comes from the card's own CardData.
            itemNameText.SetLocText(card.CardData.fancyName, card.CardData.fancyNameLocalized);
        }
        statBlock.SetCardData(card, showComparison);
    }

    // Collection page needs to be able to set the collectible data itself.
    public void SetCardData(CollectibleData collectibleData)
    {
        SetCardData(collectibleData, true);
    }

    public void SetCardData(CollectibleData collectibleData, bool showComparison)
    {

        if (itemNameText != null)
        {
            itemNameText.SetLocText(collectibleData.fancyName, collectibleData.fancyNameLocalized);
        }
        statBlock.SetCardData(collectibleData, showComparison);
    }

}
