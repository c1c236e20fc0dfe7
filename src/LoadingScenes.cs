/*
 * The loading scenes a scene can be reached through; each value is that loading scene's build index.
 * LoadAssetBundle loads the content bundles once (LoadAssetBundle.cs), Loading only waits
 * (LoadingScene.cs); both then call SceneManager.StartLoadTargetScene.
 */
public enum LoadingScenes
{
	LoadAssetBundle = (int)Scenes.LoadAssetBundle,
	Loading = (int)Scenes.Loading,
}
