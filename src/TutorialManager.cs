/*
 * Keeps one manager alive across scenes. It picks which tutorial to start from the player's
 * tutorial flags and level, creates the tutorial prefab under the UI root, and locks input while
 * it runs. When the tutorial ends, it reports the id taken from the object's name and clears up.
 * LoadTutoral and the download path both build the same "TutorialNN" name, which Tutorial and
 * TutorialEnd depend on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Model.DBF;

public class TutorialManager : MonoBehaviour {
	[HideInInspector] public UIRoot uiRoot = null;
	public TextAsset npcTalkAsset = null;
	private Tutorial _tutorial = null;
	private ConfigLib _config = null;

	[HideInInspector] public bool isActive = false;
	[HideInInspector] public bool tutorialStop = true;
	private int _startFrame = 1;

	private static TutorialManager _instance = null;
	/// <summary>
	/// The first instance is kept across scene loads; later copies destroy themselves.
	/// </summary>
	void Awake() {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else if(_instance != this) {
			Destroy(gameObject);
		}
		instance.isActive = false;
		// Tutorials are attached under the first registered UIRoot.
		instance.uiRoot = UIRoot.list[0];
	}

	public static TutorialManager instance
	{
		get
		{
			return _instance;
		}
	}

	public void LoadTutoral(int id, int frame = 1) {
		_startFrame = frame;
		LoadingManager.instance.SetLoading(true);
		isActive = true;
		tutorialStop = false;
		// The id is padded to two digits, so 5 gives "Tutorial05". This same name is the prefab
		// path, the object name and the key for the talk data.
		string tName = string.Format("Tutorial{0:D2}", id);
		GameObject tPrefab = AssetsManager.instance.GetAsset<GameObject>("TutorialPrefabs/" + tName);
		// The new object's Start runs later, so StartFrame below still takes effect.
		tPrefab = NGUITools.AddChild(uiRoot.gameObject, tPrefab);
		tPrefab.name = tName;
		_tutorial = tPrefab.GetComponent<Tutorial>();
		_tutorial.StartFrame(frame);
		LoadingManager.instance.SetLoading(false);
		MouseLocker.instance.SetMouseLock(true, "Tutorial");
	}

	/// <summary>
	/// Downloads the compressed bundle, writes it to persistent storage and decompresses it to a
	/// ".ab" file next to it. It then deletes the archive and calls DownloadComplete. Old files are
	/// removed first, and a request error throws.
	/// </summary>
	IEnumerator Download(int id) {
		string platform = string.Empty;
		string tName = string.Format("Tutorial{0:D2}", id);

		platform = "Android";
		string zipName = "Assets/TutorialPrefabs/" + tName.ToLower() + ".zip";
		string path = GameBase.rootUrl + "/" + platform + "/" + zipName + "?ver=" + GameBase.version;
		string fileName = Path.ChangeExtension(zipName, "ab");
		string filePath = Application.persistentDataPath + "/" + fileName;
		string zipPath = Application.persistentDataPath + "/" + zipName;
		string dirName = Path.GetDirectoryName(zipPath);
		if (!Directory.Exists(dirName))
		{
			Directory.CreateDirectory(dirName);
		}
		if (File.Exists(zipPath))
			File.Delete(zipPath);
		if (File.Exists(filePath))
			File.Delete(filePath);

		FileStream fs = null;
		WWW www = new WWW(path);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
			throw new Exception("wrong url");
		using (fs = File.Create(zipPath))
		{
			fs.Write(www.bytes, 0, www.bytes.Length);
			fs.Flush();
			fs.Close();
		}
		LZMA.DecompressFileLZMA(zipPath, filePath);
		File.Delete(zipPath);
		DownloadComplete(id);
	}


	void DownloadComplete(int id) {
		string tPrefabName = string.Format("Tutorial{0:D2}", id);
		string path = "Assets/TutorialPrefabs/" + tPrefabName + ".prefab";
		string fileName = "Assets/TutorialPrefabs/" + tPrefabName.ToLower() + ".ab";
		string filePath = Application.persistentDataPath + "/" + fileName;
		AssetBundle tAB = AssetBundle.LoadFromFile(filePath);
		GameObject tPrefab = tAB.LoadAsset<GameObject>(path);
		tPrefab = NGUITools.AddChild(uiRoot.gameObject, tPrefab);
		tPrefab.name = tPrefabName;
		_tutorial = tPrefab.GetComponent<Tutorial>();
		// Uses the frame remembered by the last LoadTutoral call.
		_tutorial.StartFrame(_startFrame);
		LoadingManager.instance.SetLoading(false);
		MouseLocker.instance.SetMouseLock(true, "Tutorial");
		tAB.Unload(false);
	}

	public void TutorialEnd() {
		// Reads the id back from the object's name: "Tutorial05" leaves "05", which gives 5.
		Character.ins.TutorialComplete(Convert.ToInt32(_tutorial.name.Substring("Tutorial".Length)));

		NGUITools.DestroyImmediate(_tutorial.gameObject);
		isActive = false;
		// tutorialStop stays false while some later tutorial is still due.
		if (CheckTutorialStop()) {
			tutorialStop = true;
		}
		_tutorial = null;
		MouseLocker.instance.SetMouseLock(false);
	}

	public void NextFrame() {
		// Calls that arrive when no tutorial is running are ignored.
		if (!isActive)
			return;
		_tutorial.NextFrame();
	}

	private bool CheckTutorialStop() {
		// Config row 1 is loaded once and cached, and it holds the level thresholds.
		if (_config == null)
			_config = DBFManager.configLib.Data(1) as ConfigLib;
		// Returns true only when flag 5 is set and neither level-gated tutorial (flag 10 or flag
		// 6) is still due at the current level.
		if (!Character.ins.tutorialFlag.GetFlag(5))
			return false;
		if (!Character.ins.tutorialFlag.GetFlag(10)
			&& Character.ins.lv >= _config.ExpeditionCondition)
			return false;
		if (!Character.ins.tutorialFlag.GetFlag(6)
			&& Character.ins.lv >= _config.InStoreCondition)
			return false;
		return true;
	}

	public void CheckTutorial() {
		if (_config == null)
			_config = DBFManager.configLib.Data(1) as ConfigLib;
		// Checks flags in a fixed order (0, 4, 5, 7, 10, 6) and loads the first tutorial still due
		// (1, 5, 6, 8, 11, 7). A call starts at most one tutorial.
		if (!Character.ins.tutorialFlag.GetFlag(0))
		{
			LoadTutoral(1);
		}
		else if (!Character.ins.tutorialFlag.GetFlag(4))
		{
			LoadTutoral(5);
		}
		else if (!Character.ins.tutorialFlag.GetFlag(5))
		{
			LoadTutoral(6);
		}
		else if (!Character.ins.tutorialFlag.GetFlag(7)
			&& Character.ins.lv >= _config.ExpeditionCondition)
		{
			// Sets expedition state up before tutorial 8 starts.
			Character.ins.expeditionInfo.personalStage = 0;
			Character.ins.expeditionInfo.personalTreasure = new Flag(30);
			LoadTutoral(8);
		}
		else if (!Character.ins.tutorialFlag.GetFlag(10)
			&& Character.ins.lv >= _config.ExpeditionCondition)
		{
			// Sets up a personal expedition with stage 10001 passed and treasure flags set before
			// tutorial 11 starts.
			Character.ins.expeditionInfo.type = Character.ExpeditionType.Personal;
			Character.ins.PassTheStage(10001, Character.ExpeditionType.Personal);
			Character.ins.expeditionInfo.treasure.SetFlagValue(1u, 0, 2);
			LoadTutoral(11);
		}
		else if (!Character.ins.tutorialFlag.GetFlag(6)
			&& Character.ins.lv >= _config.InStoreCondition)
		{
			LoadTutoral(7);
		}
	}

	public void CheckBattleTutorial() {
		if (!Character.ins.tutorialFlag.GetFlag(1))
		{
			LoadTutoral(2);
		}
		else if (!Character.ins.tutorialFlag.GetFlag(2))
		{
			LoadTutoral(3);
		}
	}

	public void CheckExpeditionBattleTutorial() {
		if (!Character.ins.tutorialFlag.GetFlag(8))
		{
			LoadTutoral(9);
		}
	}
}
