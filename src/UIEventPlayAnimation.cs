/*
 * Plays the animation at the given index forward and ignores indices past the end.
 */
using UnityEngine;

public class UIEventPlayAnimation : MonoBehaviour {
	public	UIPlayAnimation[]		playAnimation = new UIPlayAnimation[0];
	
	public void EventPlayAnimation(int i) {
		if(playAnimation.Length > i) {
			playAnimation[i].Play(true, false);
		}
	}
}
