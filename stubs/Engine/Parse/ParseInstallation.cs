// Stands in for the Parse SDK's ParseInstallation: this device's installation; saving it registers it with the push relay and starts polling for pushes.
using System;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseInstallation : ParseObject
	{
		private static ParseInstallation _current;
		private readonly string _installationId = Guid.NewGuid().ToString();

		private ParseInstallation() : base("_Installation")
		{
		}

		public static ParseInstallation CurrentInstallation
		{
			get
			{
				if (_current == null) _current = new ParseInstallation();
				return _current;
			}
		}

		public static ParseQuery<ParseInstallation> Query
		{
			get { return new ParseQuery<ParseInstallation>(); }
		}

		public string InstallationId
		{
			get { return _installationId; }
		}

		public override Task SaveAsync()
		{
			ParsePushPoller.Ensure();
			System.Text.Json.Nodes.JsonObject body = ParseClient.ToJson(fields);
			body["installationId"] = _installationId;
			return ParseClient.Post("installation", body);
		}
	}
}
