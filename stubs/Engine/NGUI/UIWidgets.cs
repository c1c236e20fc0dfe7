// Stands in for NGUI's drawn widgets: UIRect, UIWidget, UISprite, UITexture, UI2DSprite, UILabel, UIPanel, UIAtlas, AnimatedAlpha, UIProgressBar.
using UnityEngine;

/// <summary>Base of widgets and panels; holds the alpha (not abstract here, so a placeholder can answer for it).</summary>
public class UIRect : MonoBehaviour
{
	float mAlpha = 1f;

	public virtual float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value; }
	}
}

public class UIWidget : UIRect
{
	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	Color mColor = new Color(1f, 1f, 1f, 1f);
	Texture mTexture;

	public int width = 100;
	public int height = 100;

	public AspectRatioSource keepAspectRatio { get; set; }

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	/// <summary>The widget's alpha is its color's alpha.</summary>
	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public virtual Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(width, height); }
	}

	/// <summary>Snaps the widget to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3((float)System.Math.Round(pos.x), (float)System.Math.Round(pos.y), pos.z);
	}
}

public abstract class UIBasicSprite : UIWidget
{
}

public class UIAtlas : MonoBehaviour
{
}

public class UISprite : UIBasicSprite
{
	public UIAtlas atlas { get; set; }

	public string spriteName { get; set; }
}

public class UITexture : UIBasicSprite
{
}

public class UI2DSprite : UIBasicSprite
{
}

public class UILabel : UIWidget
{
	string mText = string.Empty;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	public bool applyGradient { get; set; }

	public Color effectColor { get; set; }
}

public class UIPanel : UIRect
{
	public int depth { get; set; }
}

/// <summary>Alpha driven by an animation: applied to the widget or panel of the same object each frame.</summary>
public class AnimatedAlpha : MonoBehaviour
{
	public float alpha = 1f;

	UIRect mRect;

	void LateUpdate()
	{
		if (mRect == null)
			mRect = GetComponent<UIRect>();
		if (mRect != null)
			mRect.alpha = alpha;
	}
}

public class UIProgressBar : UIWidgetContainer
{
	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}
