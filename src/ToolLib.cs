/*
 * Small shared helpers: an in-place shuffle driven by a given random, a weighted draw's pick, and
 * the colouring of the value placeholders in a skill description with NGUI markup.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace NLToolLib
{
	public static class ToolLib
	{
		/// <summary>
		/// The index whose share of the weights, taken in order, holds roll (drawn below their sum); -1 past them.
		/// </summary>
		public static int IndexByWeight(System.Collections.Generic.IList<int> weights, int roll)
		{
			for (int i = 0; i < weights.Count; i++)
			{
				if (roll < weights[i])
				{
					return i;
				}
				roll -= weights[i];
			}
			return -1;
		}

		// A format item such as {0} or {0:N0}, with the '%' that may follow it.
		private static readonly Regex _placeholder = new Regex(@"\{\d+(?:[,:][^}]*)?\}%?");

		/// <summary>
		/// Fisher-Yates shuffle in place; a null random gets a new one.
		/// </summary>
		public static void Shuffle<T>(T[] array, System.Random random)
		{
			if (random == null)
			{
				random = new System.Random();
			}
			for (int i = array.Length - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T temp = array[i];
				array[i] = array[j];
				array[j] = temp;
			}
		}

		/// <summary>
		/// Wraps each value placeholder of desc (with its '%') in the NGUI colour code [rrggbb]...[-],
		/// and in bold [b]...[/b] when bold is set. The result is still a format string: with
		/// 191, 255, 215, "Attack +{0}%" gives "Attack +[bfffd7]{0}%[-]".
		/// </summary>
		public static string ChangeDesc(string desc, int r, int g, int b, bool bold = false)
		{
			if (string.IsNullOrEmpty(desc))
			{
				return string.Empty;
			}
			string color = string.Format("[{0:x2}{1:x2}{2:x2}]", r, g, b);
			return _placeholder.Replace(desc, m =>
			{
				StringBuilder sb = new StringBuilder();
				if (bold)
				{
					sb.Append("[b]");
				}
				sb.Append(color).Append(m.Value).Append("[-]");
				if (bold)
				{
					sb.Append("[/b]");
				}
				return sb.ToString();
			});
		}
	}
}
