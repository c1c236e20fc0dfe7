/*
 * Keeps one loader alive across scene loads. The first instance records its scene with
 * SceneManager, and any later instance destroys itself.
 */
using UnityEngine;

public class SceneLoader : MonoBehaviour {
	public static SceneLoader ins = null;
	
	public Scenes own;
	
	void Awake() {
		if(ins == null) {
			ins = this;
			DontDestroyOnLoad(gameObject);

			SceneManager.ins.OwnSecne = (int)own;
			return;
		}else if(ins != this) {
			Destroy(gameObject);
		}
	}
	
	public void LoadLevel(Scenes target) {
		if(UIManager.instance != null) {
			UIManager.instance.Free();
		}
		SceneManager.ins.LoadScene((int)target);
	}
}
