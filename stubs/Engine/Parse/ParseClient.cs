// Stands in for the Parse SDK's HTTP layer: JSON calls to the push relay of the server stand-in at setting PARSE_URL (default http://127.0.0.1:<GAME_SERVER_PORT or 8600>/parse).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
	internal static class ParseClient
	{
		private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		internal static string BaseUrl()
		{
			string url = Environment.GetEnvironmentVariable("PARSE_URL");
			if (string.IsNullOrEmpty(url))
			{
				url = "http://127.0.0.1:" + UnityEngine.Engine.GameServerPort() + "/parse";
			}
			return url.TrimEnd('/');
		}

		// The call is made at once (real time, up to 5 s), so its outcome is known on the next frame and runs repeat; a call that nothing
		// answers (or that the relay refuses) returns a faulted task, which nobody waits on.
		internal static Task<string> Post(string path, JsonObject body)
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, BaseUrl() + "/" + path);
			request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
			return Call(request);
		}

		internal static Task<string> Get(string pathAndQuery)
		{
			return Call(new HttpRequestMessage(HttpMethod.Get, BaseUrl() + "/" + pathAndQuery));
		}

		private static Task<string> Call(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = _http.Send(request))
				{
					response.EnsureSuccessStatusCode();
					using (StreamReader reader = new StreamReader(response.Content.ReadAsStream(), Encoding.UTF8))
					{
						return Task.FromResult(reader.ReadToEnd());
					}
				}
			}
			catch (Exception e)
			{
				return Task.FromException<string>(e);
			}
			finally
			{
				request.Dispose();
			}
		}

		internal static JsonObject ToJson(IDictionary<string, object> values)
		{
			JsonObject obj = new JsonObject();
			if (values == null) return obj;
			foreach (KeyValuePair<string, object> pair in values)
			{
				obj[pair.Key] = pair.Value == null ? null : JsonSerializer.SerializeToNode(pair.Value, pair.Value.GetType());
			}
			return obj;
		}

		internal static object FromJson(JsonNode node)
		{
			if (node == null) return null;
			if (node is JsonObject)
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (KeyValuePair<string, JsonNode> pair in node.AsObject())
				{
					dict[pair.Key] = FromJson(pair.Value);
				}
				return dict;
			}
			if (node is JsonArray)
			{
				List<object> list = new List<object>();
				foreach (JsonNode item in node.AsArray())
				{
					list.Add(FromJson(item));
				}
				return list;
			}
			JsonElement element = node.GetValue<JsonElement>();
			switch (element.ValueKind)
			{
				case JsonValueKind.String: return element.GetString();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
			}
			return null;
		}
	}
}
