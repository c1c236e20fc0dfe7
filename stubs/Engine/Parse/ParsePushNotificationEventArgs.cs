// Stands in for the Parse SDK's ParsePushNotificationEventArgs: the payload of a push that reached this device.
using System;
using System.Collections.Generic;

namespace Parse
{
	public class ParsePushNotificationEventArgs : EventArgs
	{
		private readonly IDictionary<string, object> _payload;
		private readonly string _stringPayload;

		internal ParsePushNotificationEventArgs(IDictionary<string, object> payload, string stringPayload)
		{
			_payload = payload;
			_stringPayload = stringPayload;
		}

		public IDictionary<string, object> Payload
		{
			get { return _payload; }
		}

		public string StringPayload
		{
			get { return _stringPayload; }
		}
	}
}
