/*
 * The game's scenes by build index: SceneManager loads a scene with Application.LoadLevel((int)scene).
 * Init is the boot scene (index 0, SceneInitializer); the two loading scenes sit between a scene and
 * its target (see LoadingScenes and SceneNameHolder).
 */
public enum Scenes
{
	Init = 0,
	Start = 1,
	Main = 2,
	ExpeditionBattle = 3,
	Battle = 4,
	Error = 5,
	LoadAssetBundle = 6,
	Loading = 7,
}
