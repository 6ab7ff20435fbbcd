/// <summary>
/// What a BuffData pickup restores.
/// </summary>
public enum Buff
{
	Health,
	Energy
}
