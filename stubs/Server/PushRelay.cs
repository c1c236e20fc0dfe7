// Stands in for the Parse push service: keeps the installations the Parse stand-in saves and queues each push for every installation its query matches, until that device polls.
//
// HTTP under /parse/ (bodies JSON):
//   POST /parse/installation  {installationId, field: value, ...}  -> {"objectId": installationId}   (fields merge into the stored ones)
//   POST /parse/push          {"where": {field: value, ...}, "data": {...}}  -> {"result": true, "count": n}
//   GET  /parse/poll?installationId=..  -> {"pushes": [data, ...]}  (and forgets them)
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

public class PushRelay
{
	private class Installation
	{
		public JsonObject fields = new JsonObject();
		public List<JsonNode> pending = new List<JsonNode>();
	}

	private readonly object _lock = new object();
	private readonly Dictionary<string, Installation> _installations = new Dictionary<string, Installation>();

	// Answers a /parse/* request.
	public void Handle(HttpListenerContext ctx)
	{
		string path = ctx.Request.Url.AbsolutePath;
		string action = path.Substring("/parse/".Length).TrimEnd('/');
		string method = ctx.Request.HttpMethod;
		try
		{
			if (action == "installation" && method == "POST") Reply(ctx, 200, SaveInstallation(ReadBody(ctx)));
			else if (action == "push" && method == "POST") Reply(ctx, 200, QueuePush(ReadBody(ctx)));
			else if (action == "poll" && method == "GET") Reply(ctx, 200, Poll(ctx.Request.QueryString["installationId"]));
			else Reply(ctx, 404, Error("no such Parse call: " + method + " " + path));
		}
		catch (Exception e)
		{
			Reply(ctx, 400, Error(e.Message));
		}
	}

	private JsonObject SaveInstallation(JsonObject body)
	{
		string id = (string)body["installationId"];
		if (string.IsNullOrEmpty(id)) throw new ArgumentException("installationId missing");
		lock (_lock)
		{
			Installation installation;
			if (!_installations.TryGetValue(id, out installation))
			{
				installation = new Installation();
				_installations[id] = installation;
			}
			foreach (KeyValuePair<string, JsonNode> pair in body)
			{
				installation.fields[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
			}
		}
		JsonObject reply = new JsonObject();
		reply["objectId"] = id;
		return reply;
	}

	// A push goes to every installation whose fields equal each of the query's equal-to conditions.
	private JsonObject QueuePush(JsonObject body)
	{
		JsonObject where = body["where"] as JsonObject ?? new JsonObject();
		JsonNode data = body["data"] ?? new JsonObject();
		int count = 0;
		lock (_lock)
		{
			foreach (Installation installation in _installations.Values)
			{
				bool matches = true;
				foreach (KeyValuePair<string, JsonNode> condition in where)
				{
					JsonNode value;
					if (!installation.fields.TryGetPropertyValue(condition.Key, out value) || !JsonNode.DeepEquals(value, condition.Value))
					{
						matches = false;
						break;
					}
				}
				if (!matches) continue;
				installation.pending.Add(data.DeepClone());
				count++;
			}
		}
		JsonObject reply = new JsonObject();
		reply["result"] = true;
		reply["count"] = count;
		return reply;
	}

	private JsonObject Poll(string id)
	{
		JsonArray pushes = new JsonArray();
		lock (_lock)
		{
			Installation installation;
			if (id != null && _installations.TryGetValue(id, out installation))
			{
				foreach (JsonNode push in installation.pending)
				{
					pushes.Add(push);
				}
				installation.pending.Clear();
			}
		}
		JsonObject reply = new JsonObject();
		reply["pushes"] = pushes;
		return reply;
	}

	private static JsonObject ReadBody(HttpListenerContext ctx)
	{
		return JsonNode.Parse(GameServer.ReadBody(ctx)).AsObject();
	}

	private static JsonObject Error(string text)
	{
		JsonObject error = new JsonObject();
		error["error"] = text;
		return error;
	}

	private static void Reply(HttpListenerContext ctx, int status, JsonObject body)
	{
		GameServer.Reply(ctx, status, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString()));
	}
}
