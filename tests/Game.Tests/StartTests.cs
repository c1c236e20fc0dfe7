// The start job: the start screen, the content download and the way to the Main scene.
using System.IO;
using Model.DBF;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartDownloadsContentAndReachesMainWithTables()
	{
		GameRun.Boot();
		// The default data path holds no content, so this start downloads it.
		GameRun.StartToMain();

		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "dbf.ab")));
		// The stored version equals the server's content version.
		Assert.Equal(GameRun.server.contentVersion, PlayerPrefManager.instance.GetVersion());
		Assert.NotNull(DBFManager.configLib.Data(1) as ConfigLib);
		Assert.False(string.IsNullOrEmpty(GameBase.GetItemName(GameBase.ITEM_COIN)));
		Assert.NotNull(GameMain_Main.instance);
	}

	[Fact]
	public void SecondStartWithTheSameVersionSkipsTheDownload()
	{
		// A fresh temp directory serves both starts, so the second start sees what the first one
		// stored.
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
		GameRun.Boot(dataPath: data);
		GameRun.StartToMain();
		File.Delete(Path.Combine(data, "npc_01.ab"));

		GameRun.Boot(dataPath: data);
		GameRun.StartToMain();
		// Because the version is unchanged, nothing is downloaded, and the deleted file stays
		// missing.
		Assert.False(File.Exists(Path.Combine(data, "npc_01.ab")));
	}

	[Theory]
	[InlineData("2.005.0")]
	[InlineData("3.1.0")]
	public void AppOlderThanTheConfigShowsTheStorePanelAndStops(string newer)
	{
		string version = GameRun.server.contentVersion;
		// The server's content version is saved here and restored in the finally block, so other
		// tests get the usual version.
		GameRun.server.contentVersion = newer;
		try
		{
			GameRun.Boot();
			Assert.True(GameRun.Until(() => GameRun.Active("_click") == null && GameRun.Active("_goStore") != null));
			// Running 200 more with a condition that never holds shows the loading cycle never
			// appears.
			Engine.RunUntil(() => false, 200);
			Assert.Null(GameRun.Active("_cycle"));
			Assert.True(GameRun.InScene(Scenes.Start));

			Assert.True(Engine.Click("_goStore"));
			Assert.True(Engine.quit);
		}
		finally
		{
			GameRun.server.contentVersion = version;
		}
	}

	[Fact]
	public void ConfigAddressThatDoesNotAnswerLeavesTheStartScreenWaiting()
	{
		// The config address is one that nothing answers.
		GameRun.Boot("http://127.0.0.1:9/config.xml");
		Assert.True(GameRun.Until(() => GameRun.InScene(Scenes.Start) && GameRun.Active("_click") == null));
		Engine.RunUntil(() => false, 300);
		Assert.True(GameRun.InScene(Scenes.Start));
		Assert.Null(GameRun.Active("_cycle"));
		Assert.Null(GameRun.Active("_goStore"));
	}
}
