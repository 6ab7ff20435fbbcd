/// <summary>
/// The attach points on a car that weapons mount to; each name is also the name of the attach
/// point object in the car prefab.
/// </summary>
public enum ItemMountLocation
{
	None,
	AttachPointFront,
	AttachPointHoodLeft,
	AttachPointHoodRight,
	AttachPointRoof,
	AttachPointLeft,
	AttachPointRight,
	AttachPointBack
}
