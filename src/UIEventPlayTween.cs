/*
 * Plays the tween at the given index forward and ignores indices past the end.
 */
using UnityEngine;

public class UIEventPlayTween : MonoBehaviour {
	public	UIPlayTween[]		playTween = new UIPlayTween[0];
	
	public void EventPlayTween(int i) {
		if(playTween.Length > i) {
			playTween[i].Play(true);
		}
	}
}
