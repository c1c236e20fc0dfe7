// Stands in for the Parse SDK's push receiver: a hidden kept object that asks the push relay (at once, like every Parse call here) about once a second of game time for pushes to this installation.
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	internal class ParsePushPoller : MonoBehaviour
	{
		private static ParsePushPoller _instance;
		private float _nextPoll;

		internal static void Ensure()
		{
			if (_instance != null) return;
			GameObject go = new GameObject("ParsePushPoller");
			DontDestroyOnLoad(go);
			_instance = go.AddComponent<ParsePushPoller>();
		}

		private void Update()
		{
			if (Time.time < _nextPoll) return;
			_nextPoll = Time.time + 1f;
			string id = ParseInstallation.CurrentInstallation.InstallationId;
			Task<string> poll = ParseClient.Get("poll?installationId=" + System.Uri.EscapeDataString(id));
			if (poll.Status != TaskStatus.RanToCompletion) return;
			foreach (JsonNode push in JsonNode.Parse(poll.Result)["pushes"].AsArray())
			{
				ParsePush.RaiseReceived(push.AsObject());
			}
		}
	}
}
