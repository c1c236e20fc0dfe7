// Stands in for the Parse SDK's ParsePush: sends a push (its Data) through the server stand-in to the installations its Query matches; pushes for this device raise ParsePushNotificationReceived.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
	public class ParsePush
	{
		public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

		public ParseQuery<ParseInstallation> Query { get; set; }

		public IDictionary<string, object> Data { get; set; }

		public Task SendAsync()
		{
			JsonObject body = new JsonObject();
			body["where"] = ParseClient.ToJson(Query != null ? Query.equalTo : new Dictionary<string, object>());
			body["data"] = ParseClient.ToJson(Data);
			return ParseClient.Post("push", body);
		}

		internal static void RaiseReceived(JsonObject data)
		{
			IDictionary<string, object> payload = (IDictionary<string, object>)ParseClient.FromJson(data);
			if (ParsePushNotificationReceived != null)
			{
				ParsePushNotificationReceived(ParseInstallation.CurrentInstallation, new ParsePushNotificationEventArgs(payload));
			}
		}
	}
}
