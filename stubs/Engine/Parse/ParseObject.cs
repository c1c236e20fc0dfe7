// Stands in for the Parse SDK's ParseObject: a set of named fields saved to the Parse back end (here the server stand-in).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		protected readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		private readonly string _className;

		public ParseObject(string className)
		{
			_className = className;
		}

		// Reading a field that was never set throws KeyNotFoundException, as the SDK does.
		public object this[string key]
		{
			get { return fields[key]; }
			set { fields[key] = value; }
		}

		public virtual Task SaveAsync()
		{
			return ParseClient.Post("classes/" + _className, ParseClient.ToJson(fields));
		}
	}
}
