/*
 * Asset data naming the starting scene and, for each scene, its loading scene and whether it loads
 * additively.
 */
using UnityEngine;

public class SceneNames : ScriptableObject
{
	public Scenes initScene;
	public SceneNameHolder[] scenes;
}

[System.Serializable]
public class SceneNameHolder
{
	public	Scenes				own;
	public	LoadingScenes	loading;
	public	bool				isAdditiveLoading = false;
}
