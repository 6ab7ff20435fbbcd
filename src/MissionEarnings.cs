/*
 * Sorts the profile's loot into card, treasure and trinket lists and copies the bonus currency,
 * all once in the constructor. Each loot name is looked up as CollectibleData and filed by its
 * runtime type, with cars and items becoming cards. TrinketValue then sums the trinket list on
 * each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionEarnings
{
    //Accessors

    public List<TrinketData> Trinkets { get; private set; }
    public List<CollectibleData> Cards { get; private set; }
    public List<TreasureData> Treasure { get; private set; }
    /// <summary>
    /// Recomputed on every read, and an empty list gives 0. Example: trinkets worth 5 and 10 give
    /// 15.
    /// </summary>
    public int TrinketValue
    {
        get
        {
            int total = 0;

            Trinkets.ForEach(trinket =>
                {
                    total += trinket.CurrencyValue;
                });

            return total;
        }
    }
    public int BonusCurrency { get; set; }

    //Constructor

    public MissionEarnings()
    {
        Trinkets = new List<TrinketData>();
        Cards = new List<CollectibleData>();
        Treasure = new List<TreasureData>();

        GenerateProfileEarnings();

        // Sort the cards by rarity from most rare to least rare
        Cards.Sort((lhs, rhs) => { return (int)rhs.rarity - (int)lhs.rarity; });
    }

    //Private methods

    private void GenerateProfileEarnings()
    {
        for (int i = 0; i < Profile.LootCount; i++)
        {
            string name = Profile.GetLoot(i);
            CollectibleData data = GameData.Find<CollectibleData>(name);

            // Loot that matches none of these types, including a lookup that yields null, is only
            // logged and left out of every list.
            if (data is CarData || data is ItemData)
            {
                Cards.Add(data);
            }
            else if (data is TreasureData)
            {
                Treasure.Add(data as TreasureData);
            }
            else if (data is TrinketData)
            {
                Trinkets.Add(data as TrinketData);
            }
            else
            {
                L.LogError("Unknown CollectibleData in Loot (" + data + ")");
            }
        }

        // Copied as a value, so later profile changes are not seen here.
        BonusCurrency = Profile.BonusSoftCurrency;
    }
}
