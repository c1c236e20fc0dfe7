// Stands in for NGUI's tweens and animation players: UITweener, TweenAlpha/Color/Position/Scale, UIPlayTween, UIPlayAnimation, TypewriterEffect.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a value from `from` to `to` over duration seconds while enabled (forward or back),
/// then disables itself and runs onFinished with current set.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public static UITweener current;

	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor = 0f;
	float mDirection = 1f;

	/// <summary>How far along the tween is, 0 (from) to 1 (to).</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	void Update()
	{
		mFactor += duration > 0f ? mDirection * Time.deltaTime / duration : mDirection;
		bool done = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
		tweenFactor = mFactor;
		OnUpdate(mFactor);
		if (done)
		{
			enabled = false;
			NGUITools.Raise(ref current, this, onFinished);
		}
	}

	/// <summary>Applies the value at that point of the tween.</summary>
	protected abstract void OnUpdate(float factor);

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Back to the start of the current direction.</summary>
	public void ResetToBeginning()
	{
		mFactor = mDirection < 0f ? 1f : 0f;
		OnUpdate(mFactor);
	}

	/// <summary>The tweener of the object (added when missing), playing forward from its start.</summary>
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
			comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.enabled = true;
		return comp;
	}

	/// <summary>A tween of no length lands on its end value at once.</summary>
	protected void EndIfInstant()
	{
		if (duration > 0f)
			return;
		mFactor = 1f;
		OnUpdate(1f);
		enabled = false;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;

	public float value
	{
		get { return Rect() != null ? mRect.alpha : 1f; }
		set
		{
			if (Rect() != null)
				mRect.alpha = value;
		}
	}

	UIRect Rect()
	{
		if (mRect == null)
			mRect = GetComponent<UIRect>();
		return mRect;
	}

	protected override void OnUpdate(float factor)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenColor : UITweener
{
	public Color from = new Color(1f, 1f, 1f, 1f);
	public Color to = new Color(1f, 1f, 1f, 1f);

	UIWidget mWidget;

	public Color value
	{
		get { return Widget() != null ? mWidget.color : from; }
		set
		{
			if (Widget() != null)
				mWidget.color = value;
		}
	}

	UIWidget Widget()
	{
		if (mWidget == null)
			mWidget = GetComponent<UIWidget>();
		return mWidget;
	}

	protected override void OnUpdate(float factor)
	{
		value = new Color(Mathf.Lerp(from.r, to.r, factor), Mathf.Lerp(from.g, to.g, factor),
			Mathf.Lerp(from.b, to.b, factor), Mathf.Lerp(from.a, to.a, factor));
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace = false;

	public Vector3 value
	{
		get { return worldSpace ? transform.position : transform.localPosition; }
		set
		{
			if (worldSpace)
				transform.position = value;
			else
				transform.localPosition = value;
		}
	}

	protected override void OnUpdate(float factor)
	{
		value = new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor));
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.worldSpace = worldSpace;
		comp.from = comp.value;
		comp.to = pos;
		comp.EndIfInstant();
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = new Vector3(1f, 1f, 1f);
	public Vector3 to = new Vector3(1f, 1f, 1f);

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor)
	{
		value = new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor));
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		comp.EndIfInstant();
		return comp;
	}
}

/// <summary>Plays the tweens of tweenTarget (its own object when unset); when all are done, runs onFinished with current set.</summary>
public class UIPlayTween : MonoBehaviour
{
	public static UIPlayTween current;

	public GameObject tweenTarget;
	public bool includeChildren = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	readonly List<UITweener> mTweens = new List<UITweener>();
	bool mPlaying;

	void Awake()
	{
		if (tweenTarget == null)
			tweenTarget = gameObject;
	}

	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		mTweens.Clear();
		foreach (UITweener tw in go.GetComponentsInChildren<UITweener>())
		{
			if (includeChildren || tw.gameObject == go)
			{
				tw.Play(forward);
				mTweens.Add(tw);
			}
		}
		mPlaying = true;
		// Nothing would ever tick a player that is switched off: it finishes at once.
		if (!isActiveAndEnabled)
			Finish();
	}

	void Update()
	{
		if (!mPlaying)
			return;
		foreach (UITweener tw in mTweens)
		{
			if (tw != null && tw.isActiveAndEnabled)
				return;
		}
		Finish();
	}

	void Finish()
	{
		mPlaying = false;
		NGUITools.Raise(ref current, this, onFinished);
	}
}

namespace AnimationOrTween
{
	public enum EnableCondition { DoNothing, EnableThenPlay, IgnoreDisabledState }
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

/// <summary>Plays a clip of the target animation; after the clip's length (0 for a placeholder) runs onFinished with current set.
/// As set on a panel's prefab, it can switch the target's object on before playing and off once played.</summary>
public class UIPlayAnimation : MonoBehaviour
{
	public static UIPlayAnimation current;

	public Animation target;
	public string clipName;
	public AnimationOrTween.EnableCondition ifDisabledOnPlay = AnimationOrTween.EnableCondition.DoNothing;
	public AnimationOrTween.DisableCondition disableWhenFinished = AnimationOrTween.DisableCondition.DoNotDisable;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mPlaying;
	bool mForward;
	float mLeft;

	public void Play(bool forward)
	{
		Play(forward, true);
	}

	/// <summary>With onlyIfDifferent, a play in the direction already running goes on as it is.</summary>
	public void Play(bool forward, bool onlyIfDifferent)
	{
		if (onlyIfDifferent && mPlaying && mForward == forward)
			return;
		if (target == null)
			target = GetComponentInChildren<Animation>();
		if (target != null && ifDisabledOnPlay == AnimationOrTween.EnableCondition.EnableThenPlay && !target.gameObject.activeInHierarchy)
			NGUITools.SetActive(target.gameObject, true);
		AnimationClip clip = null;
		if (target != null)
		{
			clip = string.IsNullOrEmpty(clipName) ? target.clip : target.GetClip(clipName);
			if (clip != null)
			{
				if (string.IsNullOrEmpty(clipName))
					target.Play();
				else
					target.Play(clipName, PlayMode.StopAll);
			}
		}
		mForward = forward;
		mLeft = clip != null ? clip.length : 0f;
		mPlaying = true;
		// Nothing would ever tick a player that is switched off: it finishes at once.
		if (!isActiveAndEnabled)
			Finish();
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	void Update()
	{
		if (!mPlaying)
			return;
		mLeft -= Time.deltaTime;
		if (mLeft <= 0f)
			Finish();
	}

	void Finish()
	{
		mPlaying = false;
		NGUITools.Raise(ref current, this, onFinished);
		if (target != null && (int)disableWhenFinished == (mForward ? 1 : -1))
			NGUITools.SetActive(target.gameObject, false);
	}
}

/// <summary>
/// Types the text of the label on its object, charsPerSecond characters a second; when all is shown,
/// runs onFinished with current set.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
	public static TypewriterEffect current;

	public int charsPerSecond = 20;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	UILabel mLabel;
	string mFullText = string.Empty;
	float mShown;
	bool mActive;
	bool mReset = true;

	/// <summary>True while the text is still being typed.</summary>
	public bool isActive
	{
		get { return mActive; }
	}

	void OnEnable()
	{
		mReset = true;
		mActive = true;
	}

	/// <summary>Takes the label's present text as the text to type and starts over from none.</summary>
	public void ResetToBeginning()
	{
		if (mLabel == null)
			mLabel = GetComponent<UILabel>();
		mFullText = mLabel != null ? mLabel.text : string.Empty;
		mReset = false;
		mShown = 0f;
		mActive = true;
		if (mLabel != null)
			mLabel.text = string.Empty;
	}

	void Update()
	{
		if (mReset)
			ResetToBeginning();
		if (!mActive)
			return;
		mShown += charsPerSecond * Time.deltaTime;
		if (mShown < mFullText.Length)
		{
			mLabel.text = mFullText.Substring(0, (int)mShown);
			return;
		}
		Finish();
	}

	/// <summary>Shows the whole text at once and ends the typing.</summary>
	public void Finish()
	{
		if (mReset)
			ResetToBeginning();
		if (!mActive)
			return;
		mActive = false;
		if (mLabel != null)
			mLabel.text = mFullText;
		NGUITools.Raise(ref current, this, onFinished);
	}
}
