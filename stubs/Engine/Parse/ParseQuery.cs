// Stands in for the Parse SDK's ParseQuery<T>: the equal-to conditions that pick the objects (here the installations a push goes to).
using System.Collections.Generic;

namespace Parse
{
	public class ParseQuery<T> where T : ParseObject
	{
		internal readonly Dictionary<string, object> equalTo;

		internal ParseQuery() : this(new Dictionary<string, object>())
		{
		}

		private ParseQuery(Dictionary<string, object> equalTo)
		{
			this.equalTo = equalTo;
		}

		// Returns a new query with one more condition; the original is left as it was.
		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			Dictionary<string, object> conditions = new Dictionary<string, object>(equalTo);
			conditions[key] = value;
			return new ParseQuery<T>(conditions);
		}
	}
}
