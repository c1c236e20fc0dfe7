// Stands in for Photon's wire serialization: turns RPC arguments and property tables into typed JSON for the stand-in room relay.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;

internal static class PhotonCodec
{
	// A value goes as [tag, value] so that its .NET type survives the trip: an int stays an int.
	public static JsonNode Encode(object value)
	{
		if (value == null) return null;
		if (value is string) return Tag("s", JsonValue.Create((string)value));
		if (value is int) return Tag("i", JsonValue.Create((int)value));
		if (value is bool) return Tag("b", JsonValue.Create((bool)value));
		if (value is long) return Tag("l", JsonValue.Create((long)value));
		if (value is float) return Tag("f", JsonValue.Create((float)value));
		if (value is double) return Tag("d", JsonValue.Create((double)value));
		if (value is byte) return Tag("y", JsonValue.Create((byte)value));
		if (value is short) return Tag("h", JsonValue.Create((short)value));
		if (value is Enum) return Tag("i", JsonValue.Create(Convert.ToInt32(value)));
		if (value is byte[]) return Tag("B", JsonValue.Create(Convert.ToBase64String((byte[])value)));
		if (value is Hashtable)
		{
			JsonArray pairs = new JsonArray();
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)value)
			{
				pairs.Add(new JsonArray(Encode(pair.Key), Encode(pair.Value)));
			}
			return Tag("H", pairs);
		}
		if (value is string[] || value is int[] || value is object[])
		{
			JsonArray items = new JsonArray();
			foreach (object item in (Array)value)
			{
				items.Add(value is string[] ? JsonValue.Create((string)item) : value is int[] ? JsonValue.Create((int)item) : Encode(item));
			}
			return Tag(value is string[] ? "S" : value is int[] ? "I" : "A", items);
		}
		// A Vector3, Quaternion or PhotonPlayer throws here, even though PUN registers these as
		// custom types and sends them. Other arrays, such as a float[], also throw here, although
		// Photon can serialize them.
		throw new ArgumentException("Photon stand-in cannot serialize a " + value.GetType().FullName);
	}

	public static object Decode(JsonNode node)
	{
		if (node == null) return null;
		JsonArray tagged = node.AsArray();
		string tag = tagged[0].GetValue<string>();
		JsonNode v = tagged[1];
		switch (tag)
		{
			case "s": return v.GetValue<string>();
			case "i": return v.GetValue<int>();
			case "b": return v.GetValue<bool>();
			case "l": return v.GetValue<long>();
			case "f": return v.GetValue<float>();
			case "d": return v.GetValue<double>();
			case "y": return v.GetValue<byte>();
			case "h": return v.GetValue<short>();
			case "B": return Convert.FromBase64String(v.GetValue<string>());
			case "H":
				Hashtable table = new Hashtable();
				foreach (JsonNode pair in v.AsArray())
				{
					table[Decode(pair[0])] = Decode(pair[1]);
				}
				return table;
			case "S":
			case "I":
			case "A":
				JsonArray items = v.AsArray();
				Array result = tag == "S" ? new string[items.Count] : tag == "I" ? (Array)new int[items.Count] : new object[items.Count];
				for (int i = 0; i < items.Count; i++)
				{
					object item = tag == "S" ? (object)items[i]?.GetValue<string>() : tag == "I" ? items[i].GetValue<int>() : Decode(items[i]);
					result.SetValue(item, i);
				}
				return result;
		}
		throw new FormatException("Photon stand-in: unknown value tag " + tag);
	}

	// A property table goes as a JSON object keyed by each encoded key's text, so the relay can merge tables without knowing the types.
	public static JsonObject EncodeProps(Hashtable props)
	{
		JsonObject obj = new JsonObject();
		if (props == null) return obj;
		foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)props)
		{
			obj[KeyText(pair.Key)] = Encode(pair.Value);
		}
		return obj;
	}

	public static Hashtable DecodeProps(JsonNode node)
	{
		Hashtable props = new Hashtable();
		if (node == null) return props;
		foreach (KeyValuePair<string, JsonNode> pair in node.AsObject())
		{
			props[Decode(JsonNode.Parse(pair.Key))] = Decode(pair.Value);
		}
		return props;
	}

	public static string KeyText(object key)
	{
		return Encode(key).ToJsonString();
	}

	// Merges changed properties into a table; a null value removes its key, as Photon does.
	public static void Merge(Hashtable target, Hashtable changes)
	{
		foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)changes)
		{
			if (pair.Value == null) target.Remove(pair.Key);
			else target[pair.Key] = pair.Value;
		}
	}

	private static JsonArray Tag(string tag, JsonNode value)
	{
		return new JsonArray(JsonValue.Create(tag), value);
	}
}
