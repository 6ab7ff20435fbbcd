/// <summary>
/// ItemSlot.Car: the car's slot, value 0, the same as ItemSlot.None. It is declared here rather than
/// in the enum so that Enum.GetNames(typeof(ItemSlot)) keeps None, Front, Hood, Top, Side at
/// positions 0 to 4 (a second name at 0 would shift them), which LoadoutScreen_V2, LoadoutSale and
/// CardRecommendation rely on.
/// </summary>
public static class ItemSlotExtensions
{
	extension( ItemSlot )
	{
		public static ItemSlot Car
		{
			get { return ItemSlot.None; }
		}
	}
}
