/*
 * Shows a card's item-slot icons by filling a fixed array of sprites with textures indexed by
 * ItemSlot value. SetCardData stores the card and then picks a case. For a car, it hides every
 * sprite and packs one icon for each slot the car has into consecutive sprites, starting at index
 * 1. For an item, it shows only sprite 1, using the texture of the item's own slot. Show
 * re-applies the stored Card, and a null card or one of any other kind hides all sprites.
 */
using UnityEngine;
using System;

public class ItemCard_ItemSlots : MonoBehaviour {

    /// <summary>
    /// Indexed by ItemSlot value and sized to the enum's member count, so every slot value has an
    /// entry.
    /// </summary>
    public Texture2D[]  slotTextures = new Texture2D[Enum.GetValues(typeof(ItemSlot)).Length];

    public BriteviaSprite[] slotSprites = new BriteviaSprite[Enum.GetValues(typeof(ItemSlot)).Length];


    public Inventory.Card Card {
        get; private set;
    }

    void Awake() {
        foreach (BriteviaSprite slotSprite in this.slotSprites) {
            if (slotSprite != null) {
                slotSprite.SetVisible(false, true);
            }
        }
    }

    public void Hide() {
        foreach (BriteviaSprite slotSprite in this.slotSprites) {
            if (slotSprite != null) {
                slotSprite.SetVisible(false, true);
            }
        }
    }

    public void Show() {
        SetCardData(Card);
    }

    public void SetCardData(Inventory.Card card) {
        Card = card;

        if (card == null) {
            Hide();

            return;
        }

        if (card.IsCar) {
            CarData cardData = card.GetData<CarData>();
            // This counts the next free sprite, not the slot value. A car with slots 2 and 4 gets
            // them drawn in sprites 1 and 2, with no gap between them.
            int     spriteIndex = 1;

            Hide();

            ForEachValidItemSlot(delegate(int index) {
                BriteviaSprite sprite = this.slotSprites[spriteIndex];
                if (cardData.HasSlot((ItemSlot)index)) {
                    sprite.Texture = this.slotTextures[index];
                    sprite.SetVisible(true, true);
                    spriteIndex++;
                }
            });
        }
        else if (card.IsItem) {
            ItemData itemData = card.GetData<ItemData>();

            ForEachValidItemSlot(delegate(int index) {
                BriteviaSprite sprite = this.slotSprites[index];
                if (index == 1) {
                    sprite.Texture = this.slotTextures[(int)itemData.itemSlot];
                    sprite.SetVisible(true, true);
                }
                else {
                    sprite.SetVisible(false, true);
                }
            });
        }
        else {
            Hide();
        }
    }

    private void ForEachValidItemSlot(Action<int> action) {
        if (action == null) {
            return;
        }

        for (int i = 0; i < Enum.GetValues(typeof(ItemSlot)).Length; i++) {
            // Only slot values 1 to 4 are visited. Value 0 and anything from 5 up are skipped,
            // whatever the enum holds.
            if (i <= 0 || i >= 5) {
                continue;
            }

            action(i);
        }
    }
}
