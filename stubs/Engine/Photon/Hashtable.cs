// Stands in for ExitGames.Client.Photon.Hashtable: Photon's property table (missing keys read as null, entries enumerate as DictionaryEntry).
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		public Hashtable(IDictionary<object, object> source) : base(source)
		{
		}

		public new object this[object key]
		{
			get
			{
				object value;
				return TryGetValue(key, out value) ? value : null;
			}
			set
			{
				base[key] = value;
			}
		}

		public new IEnumerator<DictionaryEntry> GetEnumerator()
		{
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
			{
				yield return new DictionaryEntry(pair.Key, pair.Value);
			}
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
