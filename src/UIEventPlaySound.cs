/*
 * Passes an animation event's sound index on to SoundManager.
 */
using UnityEngine;

public class UIEventPlaySound : MonoBehaviour {
	public void PlaySound(int i) {
		SoundManager.instance.PlayAniEventSound(i, true);
	}
}
