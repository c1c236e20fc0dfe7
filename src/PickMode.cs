/*
 * A side's answer result in a round, as the battle modes store it (status1P/status2P): nothing
 * yet, missed, or right, which links the cell and lets the side attack.
 */
public enum PickMode
{
	None = 0,
	Miss = 1,
	Connect = 2,
}
