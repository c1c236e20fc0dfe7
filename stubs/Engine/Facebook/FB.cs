// Stands in for the Facebook SDK 6 static FB facade: sign-in as the user of setting FB_USER_ID, kept under the data folder from one start to
// the next; Graph friend lists from setting FB_FRIENDS ("id:name,id2"); feed posts that succeed; app requests kept, one JSON line each, in the
// file of setting FB_REQUESTS (default fb-requests.jsonl in the temp folder), which every game on this machine shares.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Facebook;
using UnityEngine;

public static class FB
{
	private static bool _isInitialized;
	private static string _userId = string.Empty;
	private static int _lastRequestId;

	public static bool IsInitialized
	{
		get { return _isInitialized; }
	}

	public static bool IsLoggedIn
	{
		get { return !string.IsNullOrEmpty(_userId); }
	}

	public static string UserId
	{
		get { return _userId; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		Engine.Post(() =>
		{
			_isInitialized = true;
			_userId = File.Exists(SignInPath) ? File.ReadAllText(SignInPath) : string.Empty;
			if (onInitComplete != null) onInitComplete();
		});
	}

	public static void ActivateApp()
	{
	}

	private static string SignInPath
	{
		get { return Path.Combine(Engine.dataPath, "facebook.txt"); }
	}

	private static string RequestsPath
	{
		get
		{
			string path = Environment.GetEnvironmentVariable("FB_REQUESTS");
			return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "fb-requests.jsonl") : path;
		}
	}

	// A new start of the app (Engine.Reset): not initialized, nobody signed in until Init reads the kept sign-in.
	internal static void Reset()
	{
		_isInitialized = false;
		_userId = string.Empty;
	}

	// Signs in as the user id of setting FB_USER_ID; with the setting empty the login fails.
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		string userId = Environment.GetEnvironmentVariable("FB_USER_ID");
		FBResult result;
		if (string.IsNullOrEmpty(userId))
		{
			result = new FBResult("{\"is_logged_in\":false}", "Facebook stand-in: no user (setting FB_USER_ID is empty)");
		}
		else
		{
			JsonObject text = new JsonObject();
			text["is_logged_in"] = true;
			text["user_id"] = userId;
			text["access_token"] = "stand-in-token-" + userId;
			result = new FBResult(text.ToJsonString(), null);
		}
		Engine.Post(() =>
		{
			if (result.Error == null)
			{
				_userId = userId;
				Directory.CreateDirectory(Engine.dataPath);
				File.WriteAllText(SignInPath, userId);
			}
			if (callback != null) callback(result);
		});
	}

	// Answers the Graph queries the game sends: "me", "me/feed" (a post), "me/apprequests" (the kept requests to this user), "me/friends" and
	// "me/invitable_friends" (both lists from setting FB_FRIENDS).
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		FBResult result = AnswerGraph(query ?? string.Empty);
		Engine.Post(() =>
		{
			if (callback != null) callback(result);
		});
	}

	// Keeps the request for every recipient given, from this user with its data, and reports it as sent.
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		FBResult result;
		if (!IsLoggedIn)
		{
			result = new FBResult(null, "Facebook stand-in: not logged in");
		}
		else
		{
			JsonArray recipients = new JsonArray();
			string request = _userId + "-" + DateTime.UtcNow.Ticks;
			List<string> lines = new List<string>();
			foreach (string id in to ?? new string[0])
			{
				recipients.Add(JsonValue.Create(id));
				JsonObject sent = new JsonObject();
				sent["id"] = request + "_" + id;
				sent["to"] = Person(id, id, false);
				sent["from"] = Person(_userId, _userId, false);
				sent["message"] = message;
				sent["data"] = data;
				lines.Add(sent.ToJsonString());
			}
			File.AppendAllLines(RequestsPath, lines);
			JsonObject text = new JsonObject();
			text["request"] = request;
			text["to"] = recipients;
			result = new FBResult(text.ToJsonString(), null);
		}
		Engine.Post(() =>
		{
			if (callback != null) callback(result);
		});
	}

	private static FBResult AnswerGraph(string query)
	{
		if (!IsLoggedIn)
		{
			return new FBResult(null, "Facebook stand-in: not logged in");
		}
		string path = query.Split('?')[0].Trim('/');
		if (path == "me")
		{
			return new FBResult(Person(_userId, _userId, false).ToJsonString(), null);
		}
		if (path == "me/feed")
		{
			JsonObject post = new JsonObject();
			post["id"] = _userId + "_" + (++_lastRequestId);
			return new FBResult(post.ToJsonString(), null);
		}
		if (path == "me/apprequests")
		{
			JsonArray data = new JsonArray();
			foreach (string line in File.Exists(RequestsPath) ? File.ReadAllLines(RequestsPath) : new string[0])
			{
				JsonObject sent = JsonNode.Parse(line).AsObject();
				if ((string)sent["to"]["id"] == _userId) data.Add(sent);
			}
			JsonObject text = new JsonObject();
			text["data"] = data;
			return new FBResult(text.ToJsonString(), null);
		}
		if (path == "me/friends" || path == "me/invitable_friends")
		{
			JsonArray data = new JsonArray();
			foreach (string entry in (Environment.GetEnvironmentVariable("FB_FRIENDS") ?? string.Empty).Split(','))
			{
				string pair = entry.Trim();
				if (pair.Length == 0) continue;
				int colon = pair.IndexOf(':');
				string id = colon < 0 ? pair : pair.Substring(0, colon);
				string name = colon < 0 ? id : pair.Substring(colon + 1);
				data.Add(Person(id, name, path == "me/invitable_friends"));
			}
			JsonObject text = new JsonObject();
			text["data"] = data;
			return new FBResult(text.ToJsonString(), null);
		}
		return new FBResult(null, "Facebook stand-in: unsupported Graph query " + query);
	}

	private static JsonObject Person(string id, string name, bool withPicture)
	{
		JsonObject person = new JsonObject();
		person["id"] = id;
		person["name"] = name;
		if (withPicture)
		{
			int space = name.IndexOf(' ');
			person["first_name"] = space < 0 ? name : name.Substring(0, space);
			person["last_name"] = space < 0 ? string.Empty : name.Substring(space + 1);
			JsonObject picture = new JsonObject();
			picture["url"] = "http://graph.facebook.com/" + id + "/picture?width=128&height=128";
			JsonObject pictureData = new JsonObject();
			pictureData["data"] = picture;
			person["picture"] = pictureData;
		}
		return person;
	}
}
