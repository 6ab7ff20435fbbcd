/*
 * Describes a timed offer: its loot contents, icon, price and clock duration. Static helpers build
 * per-id key strings from fixed format patterns.
 */
using System;
using UnityEngine;

[Serializable]
public class RotatingOfferData
{
	public LootTable[] contents = new LootTable[0];
	
	public Texture2D offerIcon;
	// Clock duration
	public int duration_days;
	public int duration_hours = 4;
	public int duration_minutes;
	public int price;
	public TimeSpan TimeSpan
	{
		// Seconds are always zero. With the default fields the duration is four hours.
		get { return new TimeSpan(duration_days, duration_hours, duration_minutes, 0); }
	}
	
	private static readonly string timestampFormat = "RotatingOfferData_{0}";
	private static readonly string offerIndexFormat = "RotatingOfferData_Index_[{0}]";
	
	public static string OfferIndexKey(string id)
	{
		// The id is placed inside square brackets in the key.
		return string.Format(offerIndexFormat, id);
	}
	
	public static string TimestampKey(string id)
	{
		return string.Format(timestampFormat, id);
	}
	
	public RotatingOfferData Copy()
	{
		RotatingOfferData copy = new RotatingOfferData();
		// The copy gets its own new array of the same length, so replacing slots in one array
		// never changes the other.
		copy.contents = new LootTable[contents.Length];
		Array.Copy(contents, copy.contents, contents.Length);
		copy.offerIcon = offerIcon;
		copy.duration_days = duration_days;
		copy.duration_hours = duration_hours;
		copy.duration_minutes = duration_minutes;
		copy.price = price;
		return copy;
	}
}
