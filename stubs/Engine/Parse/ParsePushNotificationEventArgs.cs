// Stands in for the Parse SDK's ParsePushNotificationEventArgs: the payload of a push that reached this device.
using System;
using System.Collections.Generic;

namespace Parse
{
	public class ParsePushNotificationEventArgs : EventArgs
	{
		private readonly IDictionary<string, object> _payload;

		internal ParsePushNotificationEventArgs(IDictionary<string, object> payload)
		{
			_payload = payload;
		}

		public IDictionary<string, object> Payload
		{
			get { return _payload; }
		}
	}
}
