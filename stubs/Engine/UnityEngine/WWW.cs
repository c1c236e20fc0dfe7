// Stand-in for UnityEngine.WWW: a real HTTP request (or a file:// read) off the main thread, seen as done on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(60) };
		readonly string _url;
		byte[] _bytes;
		string _error;
		AssetBundle _bundle;
		Texture2D _texture;
		internal volatile bool done;
		internal readonly Task task;
		internal readonly DateTime deadline = DateTime.UtcNow.AddSeconds(15);

		public WWW(string url)
			: this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData)
			: this(url, postData, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_url = url;
			task = Task.Run(() => Fetch(postData, headers));
			Engine.AddRequest(this);
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(_url.Substring(7));
					path = Regex.IsMatch(path, "^/+[A-Za-z]:") ? path.TrimStart('/') : Regex.Replace(path, "^/+", "/");
					_bytes = File.ReadAllBytes(path);
					return;
				}
				using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, _url))
				{
					if (postData != null)
					{
						req.Content = new ByteArrayContent(postData);
					}
					if (headers != null)
					{
						foreach (KeyValuePair<string, string> h in headers)
						{
							if (req.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
							{
								req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
							}
							else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
							{
								req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage resp = await http.SendAsync(req).ConfigureAwait(false))
					{
						_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!resp.IsSuccessStatusCode)
						{
							_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception ex)
			{
				_error = ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
			}
		}

		public string url
		{
			get { return _url; }
		}

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			// Unlike Unity, progress jumps from 0 to 1, with no values in between.
			get { return done ? 1f : 0f; }
		}

		/// <summary>Null on success; a message on failure or a non-2xx status.</summary>
		public string error
		{
			get { return done ? _error : null; }
		}

		public byte[] bytes
		{
			get { return done && _bytes != null ? _bytes : new byte[0]; }
		}

		/// <summary>The body as UTF-8; a leading byte-order mark stays as the character U+FEFF.</summary>
		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (_bundle == null && done && _error == null)
				{
					_bundle = AssetBundle.FromBytes(bytes, Path.GetFileName(_url));
				}
				return _bundle;
			}
		}

		public Texture2D texture
		{
			// Unlike Unity, which decodes the downloaded image, this always gives a blank 2x2
			// texture named after the file and ignores the bytes.
			get { return _texture ?? (_texture = new Texture2D(2, 2) { name = Path.GetFileName(_url) }); }
		}

		/// <summary>Drops a request still in flight (frames stop waiting for it); a loaded bundle stays usable.</summary>
		public void Dispose()
		{
			Engine.DropRequest(this);
		}
	}
}
