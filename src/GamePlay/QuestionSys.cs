/*
 * Picks the battle questions from DBFManager.questionList with its own random, which the battles
 * reseed from the shared seed so every player of a room picks the same question. A pick keeps to
 * the asked type, then the asked category (a category id of 0 or less is drawn by the
 * QuestionTypeLib weights), then the nearest difficulty, and remembers the question, whose answer
 * GetAns gives and Answer checks. The right answer is Option1 (for a sort question, Option1 to
 * Option4 in order, joined by commas, as QuestionPlay builds the player's answer).
 */
using System.Collections.Generic;
using Model.DBF;

namespace GamePlay
{
	public class QuestionSys
	{
		static QuestionSys _instance;
		public static QuestionSys instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new QuestionSys();
				}
				return _instance;
			}
		}

		public System.Random random = new System.Random();

		/// <summary>
		/// The question picked last.
		/// </summary>
		QuestionLib _question;

		/// <summary>
		/// A question of the type, the category questionTypeID and the difficulty diff; returns its id,
		/// or -1 when the table is empty.
		/// </summary>
		public int RandQuestion(QuestionLib.QuestionType qt, int questionTypeID, int diff)
		{
			List<QuestionLib> list = OfType(qt);
			if (questionTypeID <= 0)
			{
				questionTypeID = RandCatalog(list);
			}
			List<QuestionLib> inCatalog = list.FindAll(x => x.Catalog == questionTypeID);
			if (inCatalog.Count > 0)
			{
				list = inCatalog;
			}
			return Pick(NearestDifficult(list, diff));
		}

		/// <summary>
		/// The tutorial's question: one of the type at the difficulty diff (or the nearest), of any
		/// category.
		/// </summary>
		public int RandTutorialQuestion(QuestionLib.QuestionType qt, int diff)
		{
			return Pick(NearestDifficult(OfType(qt), diff));
		}

		public string GetAns()
		{
			if (_question == null)
			{
				return string.Empty;
			}
			if (_question.Type == (int)QuestionLib.QuestionType.Sort)
			{
				return string.Join(",", new string[] { _question.Option1, _question.Option2, _question.Option3, _question.Option4 });
			}
			return _question.Option1;
		}

		public bool Answer(string ans)
		{
			return _question != null && ans == GetAns();
		}

		// Rows of the type in id order; every row when none has the type.
		List<QuestionLib> OfType(QuestionLib.QuestionType qt)
		{
			List<QuestionLib> all = new List<QuestionLib>();
			object[] rows = DBFManager.questionList.GetList();
			for (int i = 0; i < rows.Length; i++)
			{
				QuestionLib q = rows[i] as QuestionLib;
				if (q != null)
				{
					all.Add(q);
				}
			}
			all.Sort((a, b) => a.GUID.CompareTo(b.GUID));
			List<QuestionLib> list = all.FindAll(x => x.Type == (int)qt);
			return list.Count > 0 ? list : all;
		}

		// A category among those of the rows, drawn by the QuestionTypeLib weights (evenly when
		// they weigh nothing).
		int RandCatalog(List<QuestionLib> list)
		{
			List<int> catalogs = new List<int>();
			for (int i = 0; i < list.Count; i++)
			{
				if (!catalogs.Contains(list[i].Catalog))
				{
					catalogs.Add(list[i].Catalog);
				}
			}
			if (catalogs.Count == 0)
			{
				return -1;
			}
			catalogs.Sort();

			int[] weights = new int[catalogs.Count];
			int total = 0;
			for (int i = 0; i < catalogs.Count; i++)
			{
				QuestionTypeLib qtl = DBFManager.questionTypeLib.Data(catalogs[i]) as QuestionTypeLib;
				weights[i] = qtl != null ? System.Math.Max(0, qtl.Weight) : 0;
				total += weights[i];
			}
			if (total <= 0)
			{
				return catalogs[random.Next(catalogs.Count)];
			}
			int picked = NLToolLib.ToolLib.IndexByWeight(weights, random.Next(total));
			return catalogs[picked >= 0 ? picked : catalogs.Count - 1];
		}

		static List<QuestionLib> NearestDifficult(List<QuestionLib> list, int diff)
		{
			int best = int.MaxValue;
			for (int i = 0; i < list.Count; i++)
			{
				best = System.Math.Min(best, System.Math.Abs(list[i].Difficult - diff));
			}
			return list.FindAll(x => System.Math.Abs(x.Difficult - diff) == best);
		}

		int Pick(List<QuestionLib> list)
		{
			if (list.Count == 0)
			{
				_question = null;
				return -1;
			}
			_question = list[random.Next(list.Count)];
			return _question.GUID;
		}
	}
}
