/*
 * One bit for each line of the 3x3 grid: the rows, then the columns, then the two diagonals. The
 * names match the line objects of the battle screen ("Line1".."Line8").
 */
using System;

namespace GamePlay
{
	[Flags]
	public enum TTTLineFlag
	{
		None = 0,
		Line1 = 1 << 0,	// row 0
		Line2 = 1 << 1,	// row 1
		Line3 = 1 << 2,	// row 2
		Line4 = 1 << 3,	// column 0
		Line5 = 1 << 4,	// column 1
		Line6 = 1 << 5,	// column 2
		Line7 = 1 << 6,	// diagonal from the top left
		Line8 = 1 << 7,	// diagonal from the top right
	}
}
