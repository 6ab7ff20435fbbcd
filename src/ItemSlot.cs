/// <summary>
/// The loadout slots. The value indexes loadout arrays: 0 is the car's own slot (None, also read as
/// ItemSlot.Car, see ItemSlotExtensions), 1 to 4 the weapon slots, Count the number of slots.
/// Several screens rely on each value equalling its position in Enum.GetNames, so no other name may
/// share a value below Count. Item cards save their slot by name.
/// </summary>
public enum ItemSlot
{
	None,
	Front,
	Hood,
	Top,
	Side,
	Count,
	NumSlots = Count
}
