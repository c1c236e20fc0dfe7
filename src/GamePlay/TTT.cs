/*
 * The 3x3 number grid of a battle. Each cell holds a number 1..9 (TTTData.ID) and its status: -1
 * untouched, 1 answered right, 0 answered wrong. A line is made when its three cells are right.
 * new TTT() is the fixed tutorial grid 1..9 in reading order, where the tutorial's first numbers
 * 1, 5 and 9 make the diagonal; new TTT(random) lays the numbers out shuffled by that random, so
 * players sharing a seed get the same grids. GetNewLine hands out each made line once.
 */
using System.Collections.Generic;

namespace GamePlay
{
	public class TTT
	{
		public const int SIZE = 3;

		// Cell indices of each line, in the bit order of TTTLineFlag.
		static readonly int[][] LINES = new int[][]
		{
			new int[] { 0, 1, 2 },
			new int[] { 3, 4, 5 },
			new int[] { 6, 7, 8 },
			new int[] { 0, 3, 6 },
			new int[] { 1, 4, 7 },
			new int[] { 2, 5, 8 },
			new int[] { 0, 4, 8 },
			new int[] { 2, 4, 6 },
		};

		public TTTData[] grids = new TTTData[SIZE * SIZE];

		/// <summary>
		/// Lines already handed out by GetNewLine.
		/// </summary>
		TTTLineFlag _reported = TTTLineFlag.None;

		/// <summary>
		/// The tutorial grid: 1 to 9 in reading order.
		/// </summary>
		public TTT()
		{
			for (int i = 0; i < grids.Length; i++)
			{
				grids[i] = new TTTData(i + 1);
			}
		}

		/// <summary>
		/// The numbers 1 to 9 shuffled with the given random.
		/// </summary>
		public TTT(System.Random random)
		{
			int[] nums = new int[grids.Length];
			for (int i = 0; i < nums.Length; i++)
			{
				nums[i] = i + 1;
			}
			NLToolLib.ToolLib.Shuffle(nums, random);
			for (int i = 0; i < grids.Length; i++)
			{
				grids[i] = new TTTData(nums[i]);
			}
		}

		/// <summary>
		/// Index of the cell holding num, or -1.
		/// </summary>
		public int IndexOf(int num)
		{
			for (int i = 0; i < grids.Length; i++)
			{
				if (grids[i].ID == num)
				{
					return i;
				}
			}
			return -1;
		}

		public void Toggle(int idx, bool correct)
		{
			if (idx < 0 || idx >= grids.Length)
			{
				return;
			}
			grids[idx].status = correct ? 1 : 0;
		}

		/// <summary>
		/// The lines made since the last call.
		/// </summary>
		public TTTLineFlag GetNewLine()
		{
			TTTLineFlag lines = TTTLineFlag.None;
			for (int i = 0; i < LINES.Length; i++)
			{
				TTTLineFlag flag = (TTTLineFlag)(1 << i);
				if ((_reported & flag) == 0 && IsLineDone(LINES[i], -1))
				{
					lines |= flag;
				}
			}
			_reported |= lines;
			return lines;
		}

		/// <summary>
		/// The lines that a right answer on the cell of this number would make now. Nothing changes.
		/// </summary>
		public TTTLineFlag CheckNewLine(int num)
		{
			TTTLineFlag lines = TTTLineFlag.None;
			int idx = IndexOf(num);
			if (idx == -1)
			{
				return lines;
			}
			for (int i = 0; i < LINES.Length; i++)
			{
				TTTLineFlag flag = (TTTLineFlag)(1 << i);
				if ((_reported & flag) == 0 && System.Array.IndexOf(LINES[i], idx) != -1 && IsLineDone(LINES[i], idx))
				{
					lines |= flag;
				}
			}
			return lines;
		}

		/// <summary>
		/// Cell indices of the lines in flag, each index once, line by line.
		/// </summary>
		public List<int> GetLineNumIdx(TTTLineFlag flag)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < LINES.Length; i++)
			{
				if (((int)flag & (1 << i)) == 0)
				{
					continue;
				}
				for (int j = 0; j < LINES[i].Length; j++)
				{
					if (!list.Contains(LINES[i][j]))
					{
						list.Add(LINES[i][j]);
					}
				}
			}
			return list;
		}

		// A line is done when each cell is right; the cell assumeIdx counts as right.
		bool IsLineDone(int[] line, int assumeIdx)
		{
			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] != assumeIdx && grids[line[i]].status != 1)
				{
					return false;
				}
			}
			return true;
		}
	}
}
