/*
 * The game server transport used by NetworkLib. Each package is one POST to server_url with the
 * UTF-8 JSON body {"cmd":"<PackageEnum name>","data":<package>}; the reply is parsed as JSON and
 * handed, on the main thread, to the one callback registered for that package. A failed request
 * is logged and gets no callback, and so is a reply that nobody registered for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using BelsaLix;

public class NetworkManager : MonoBehaviour
{
	private static NetworkManager _instance = null;
	public static NetworkManager instance
	{
		get { return _instance; }
	}

	public string server_url = string.Empty;

	private Dictionary<PackageEnum, System.Action<object>> _callBacks = new Dictionary<PackageEnum, System.Action<object>>();

	/// <summary>
	/// The first instance is kept across scene loads; later copies destroy themselves. Each kept
	/// instance registers NetworkLib's callbacks once.
	/// </summary>
	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
			NetworkLib.instance.Init();
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}
	}

	public void RegisterCallBack(PackageEnum type, System.Action<object> callback)
	{
		_callBacks[type] = callback;
	}

	public void Send(PackageEnum type, JsonData package)
	{
		// A JsonData that was never filled writes nothing, so it is sent as an empty object.
		string data = package == null || package.GetJsonType() == JsonType.None ? "{}" : package.ToJson();
		StartCoroutine(Post(type, data));
	}

	public void Send(PackageEnum type, Dictionary<string, object> package)
	{
		StartCoroutine(Post(type, JsonMapper.ToJson(package)));
	}

	IEnumerator Post(PackageEnum type, string data)
	{
		string body = "{\"cmd\":\"" + type.ToString() + "\",\"data\":" + data + "}";
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";

		WWW www = new WWW(server_url, Encoding.UTF8.GetBytes(body), headers);
		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log("NetworkManager: " + type + " failed: " + www.error);
			yield break;
		}

		JsonData reply = null;
		try
		{
			reply = JsonMapper.ToObject(www.text.TrimStart('\uFEFF'));
		}
		catch (System.Exception e)
		{
			Debug.Log("NetworkManager: " + type + " bad reply: " + e.Message);
			yield break;
		}

		System.Action<object> callback;
		if (!_callBacks.TryGetValue(type, out callback))
		{
			Debug.Log("NetworkManager: no callback for " + type + ": " + www.text);
			yield break;
		}
		callback(reply);
	}
}
