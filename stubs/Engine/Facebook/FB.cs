// Stands in for the Facebook SDK 6 static FB facade: sign-in as the user of setting FB_USER_ID, Graph friend lists from setting FB_FRIENDS ("id:name,id2"), feed posts and app requests that succeed.
using System;
using System.Collections.Generic;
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
			if (onInitComplete != null) onInitComplete();
		});
	}

	public static void ActivateApp()
	{
	}

	// A new start of the app (Engine.Reset): not initialized, nobody signed in.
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
			if (result.Error == null) _userId = userId;
			if (callback != null) callback(result);
		});
	}

	// Answers the Graph queries the game sends: "me", "me/feed" (a post), "me/friends" and "me/invitable_friends" (both lists from setting FB_FRIENDS).
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		FBResult result = AnswerGraph(query ?? string.Empty);
		Engine.Post(() =>
		{
			if (callback != null) callback(result);
		});
	}

	// Reports the request as sent to every recipient given.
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
			foreach (string id in to ?? new string[0])
			{
				recipients.Add(JsonValue.Create(id));
			}
			JsonObject text = new JsonObject();
			text["request"] = (++_lastRequestId).ToString();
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
