/*
 * Turns a dialog button press into a call to the parent DialogRoot's OnChooseOption with this
 * option's type, first playing a click sound and, when present, the button's animation.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class DialogOption : MonoBehaviour 
{
	public enum OptionType
	{
		OK = 1,
		Cancel,
	}

	[HideInInspector]public DialogRoot root;

	public OptionType type = OptionType.OK;

	private EventDelegate eventDelegate = new EventDelegate();

	void Awake()
	{
		// Awake finds the root once, so the button must already sit under a DialogRoot at that
		// point.
		root = GetComponentInParent<DialogRoot>();
		eventDelegate.target = root;
		eventDelegate.methodName = "OnChooseOption";
		eventDelegate.parameters[0] = new EventDelegate.Parameter(type);
	}
	void OnClick()
	{
		if (type == OptionType.OK)
		{
			SoundManager.instance.PlayEventSound(EventSource.button_sound_check);
		}
		else
		{
			SoundManager.instance.PlayEventSound(EventSource.button_sound_back);
		}
		UIPlayAnimation play = transform.GetComponent<UIPlayAnimation>();
		if (null != play)
		{
			// Clearing first means each click leaves exactly one report queued for the end of the
			// animation, instead of adding one more per press.
			play.onFinished.Clear();
			play.onFinished.Add(eventDelegate);
			play.Play(true, false);
		}
		else
		{
			eventDelegate.Execute();
		}
	}
}
