// Stand-in for UnityEngine.AssetBundle: a zip archive whose entries are its assets by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object asset)
			: base(1)
		{
			this.asset = asset;
		}

		public Object asset { get; private set; }
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		bool unloaded;

		internal static AssetBundle FromBytes(byte[] data, string name)
		{
			try
			{
				AssetBundle ab = new AssetBundle();
				ab.name = name;
				// Reads the bytes as a zip archive in this stub, unlike Unity, whose bundles use
				// its own serialized format.
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/"))
						{
							continue;
						}
						using (Stream s = e.Open())
						{
							MemoryStream ms = new MemoryStream();
							s.CopyTo(ms);
							ab.entries[e.FullName] = ms.ToArray();
						}
					}
				}
				return ab;
			}
			catch (InvalidDataException)
			{
				Debug.LogError("The data of " + name + " is not an asset bundle");
				return null;
			}
		}

		/// <summary>The bundle in that file.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			// A missing file throws here, unlike Unity, whose LoadFromFile logs an error and
			// returns null.
			return FromBytes(File.ReadAllBytes(path), Path.GetFileName(path));
		}

		/// <summary>The entry for an asset name: full entry name, or the same without extension or folder.</summary>
		string Entry(string name)
		{
			if (entries.ContainsKey(name))
			{
				return name;
			}
			string bare = Path.GetFileNameWithoutExtension(name);
			foreach (string key in entries.Keys)
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(key), bare, StringComparison.OrdinalIgnoreCase)
					&& (!Path.HasExtension(name) || string.Equals(Path.GetFileName(key), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase)))
				{
					return key;
				}
			}
			return null;
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		/// <summary>A TextAsset of the entry's text, or a blank placeholder for prefabs and other kinds.</summary>
		public Object LoadAsset(string name, Type type)
		{
			if (unloaded)
			{
				Debug.LogError("AssetBundle " + this.name + " was unloaded; cannot load " + name);
				return null;
			}
			string key = Entry(name);
			string cacheKey = type.FullName + ":" + (key ?? name);
			Object o;
			if (loaded.TryGetValue(cacheKey, out o) && o != null)
			{
				return o;
			}
			bool prefab = key != null && key.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
			if (type == typeof(TextAsset) || type == typeof(Object) && key != null && !prefab)
			{
				o = key == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(key), entries[key]);
			}
			else
			{
				// Unity deserializes the stored asset itself, where this stub hands back a
				// placeholder of the asked type.
				o = Prefabs.Asset(type, Path.GetFileNameWithoutExtension(key ?? name));
			}
			loaded[cacheKey] = o;
			return o;
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return new AssetBundleRequest(LoadAsset(name));
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name)
		{
			return new AssetBundleRequest(LoadAsset(name, typeof(T)));
		}

		/// <summary>Frees the archive; with true, the assets already loaded from it are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			unloaded = true;
			entries.Clear();
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in loaded.Values)
				{
					if (o != null)
					{
						Object.DestroyImmediate(o is Component ? ((Component)o).gameObject : o);
					}
				}
			}
			loaded.Clear();
		}
	}
}
