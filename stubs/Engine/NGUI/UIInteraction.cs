// Stands in for NGUI's input widgets: UIButton, UIToggle, UIInput, UIEventListener, UIKeyBinding, UIButtonScale.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
}

/// <summary>Answers the OnClick message (sent by the engine) by running onClick with current set, unless disabled.</summary>
public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string disabledSprite;

	bool mEnabled = true;
	string mNormalSprite;

	public bool isEnabled
	{
		get { return enabled && mEnabled; }
		set
		{
			mEnabled = value;
			UpdateSprite();
		}
	}

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			UpdateSprite();
		}
	}

	/// <summary>The sprite of the button shows the normal or the disabled sprite name.</summary>
	void UpdateSprite()
	{
		string name = mEnabled ? mNormalSprite : disabledSprite;
		if (string.IsNullOrEmpty(name))
			return;
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null)
			sprite.spriteName = name;
	}

	void OnClick()
	{
		if (current != null || !isEnabled)
			return;
		NGUITools.Raise(ref current, this, onClick);
	}
}

/// <summary>A click flips the value; a change runs onChange with current set.</summary>
public class UIToggle : UIWidgetContainer
{
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mValue;

	public bool value
	{
		get { return mValue; }
		set
		{
			if (mValue == value)
				return;
			mValue = value;
			NGUITools.Raise(ref current, this, onChange);
		}
	}

	void OnClick()
	{
		if (enabled)
			value = !value;
	}
}

/// <summary>Text field: a changed value runs onChange with current set.</summary>
public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = string.Empty;

	public bool isSelected { get; set; }

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null)
				value = string.Empty;
			if (mValue == value)
				return;
			mValue = value;
			NGUITools.Raise(ref current, this, onChange);
		}
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);

	public VoidDelegate onClick;

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
			listener = go.AddComponent<UIEventListener>();
		return listener;
	}

	void OnClick()
	{
		if (onClick != null)
			onClick(gameObject);
	}
}

public class UIKeyBinding : MonoBehaviour
{
	public KeyCode keyCode = KeyCode.None;
}

public class UIButtonScale : MonoBehaviour
{
	public Transform tweenTarget;

	void Awake()
	{
		if (tweenTarget == null)
			tweenTarget = transform;
	}
}
