/*
 * One side's result of the current round: answer time, lines linked by the answer and the new
 * lines, the side's hp after each attack of the round and the hp ratio left. Init clears the round.
 */
using UnityEngine;

namespace GamePlay
{
	public class BattleInfo : MonoBehaviour
	{
		/// <summary>
		/// Seconds the side took to answer right; 0 when it did not.
		/// </summary>
		public float answerTime;
		/// <summary>
		/// The side's hp after the first [0] and the second [1] attack of the round.
		/// </summary>
		public int[] hpList = new int[2];
		public int lineLinked;
		public TTTLineFlag newLines = TTTLineFlag.None;
		/// <summary>
		/// Hp left, as a ratio of the maximum.
		/// </summary>
		public float remainsHp = 1f;

		public void Init()
		{
			answerTime = 0f;
			hpList = new int[2];
			lineLinked = 0;
			newLines = TTTLineFlag.None;
		}
	}
}
