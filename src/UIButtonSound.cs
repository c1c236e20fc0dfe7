/*
 * Plays the inspector-set SoundID through SoundManager whenever OnClick is received.
 */
using UnityEngine;

public class UIButtonSound : MonoBehaviour
{
	[SerializeField] private int SoundID;
	void OnClick ()
	{
		SoundManager.instance.PlayEventSound(SoundID, true);
	}
}
