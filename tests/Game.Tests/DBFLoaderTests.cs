// DBFLoader's rules: rows by id, a missing id, Last, Count, a repeated id and no bundle.
using System.IO;
using System.IO.Compression;
using System.Text;
using Model.DBF;
using UnityEngine;
using Xunit;

public class DBFLoaderTests
{
	static AssetBundle Bundle(string name, string json)
	{
		MemoryStream ms = new MemoryStream();
		// leaveOpen is true so the memory stream still holds the finished archive after the zip is
		// disposed, and ToArray reads those bytes.
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
			w.Write(json);
		// A fresh name under the temp folder keeps bundles from separate calls apart; WWW then
		// loads the file, and the engine is stepped up to 100 times until the download reports
		// done.
		string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".ab");
		File.WriteAllBytes(path, ms.ToArray());
		WWW www = new WWW("file://" + path);
		Engine.RunUntil(() => www.isDone, 100);
		return www.assetBundle;
	}

	static void Load(DBFLoader loader, AssetBundle bundle)
	{
		// The coroutine is handed to a LoadingScene component only so that something runs it; five
		// engine steps afterwards are what the assertions rely on to see the load finished.
		System.Collections.IEnumerator load = loader.Load<SchoolLib>("SchoolLib", bundle);
		GameObject go = new GameObject("loader");
		go.AddComponent<LoadingScene>().enabled = false;
		go.GetComponent<LoadingScene>().StartCoroutine(load);
		Engine.RunUntil(() => false, 5);
	}

	[Fact]
	public void RowsLoadByIdWithCountLastAndMissingIds()
	{
		Engine.Reset();
		DBFLoader loader = new DBFLoader();
		// The JSON object's keys are the row ids and the rows have no fields, yet GUID reads back
		// 7, so the id is taken from the key.
		Load(loader, Bundle("SchoolLib", "{\"3\":{},\"7\":{}}"));

		Assert.Equal(2, loader.Count);
		Assert.Equal(7, ((SchoolLib)loader.Data(7)).GUID);
		Assert.Null(loader.Data(5));
		Assert.Equal(7, ((SchoolLib)loader.Last).GUID);
	}

	[Fact]
	public void RepeatedIdStopsTheLoadUntilCleared()
	{
		Engine.Reset();
		DBFLoader loader = new DBFLoader();
		AssetBundle bundle = Bundle("SchoolLib", "{\"3\":{}}");
		Load(loader, bundle);
		// Loading the same bundle again meets id 3 a second time: the count stays 1, and after
		// Clear the same bundle loads its one row again.
		Load(loader, bundle);
		Assert.Equal(1, loader.Count);

		loader.Clear();
		Load(loader, bundle);
		Assert.Equal(1, loader.Count);
	}

	[Fact]
	public void LoadWithoutABundleEndsWithAnEmptyTable()
	{
		Engine.Reset();
		DBFLoader loader = new DBFLoader();
		// With no bundle the coroutine is drained by hand, with no engine steps.
		System.Collections.IEnumerator load = loader.Load<SchoolLib>("SchoolLib");
		while (load.MoveNext())
		{
		}
		Assert.Equal(0, loader.Count);
	}
}
