// Small working replacement for NGUI, written from its callers in src/: widgets keep their text,
// sprite, colour and size, toggles run their onChange, grids lay out, tweens move a widget's height.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;

	public EventDelegate (MonoBehaviour target, string methodName)
	{
		this.target = target;
		this.methodName = methodName;
	}

	public void Execute ()
	{
		if (target != null) Engine.Call (target, methodName, null, false);
	}
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate> ();
	[SerializeField] bool mIsActive;

	public bool value {
		get { return mIsActive; }
		set {
			if (mIsActive == value) return;
			mIsActive = value;
			// A toggle changed inside another toggle's onChange runs none of its own delegates;
			// NGUI saves current, runs them and restores it.
			if (current != null) return;
			current = this;
			try {
				foreach (EventDelegate d in onChange.ToArray ()) d.Execute ();
			} finally {
				current = null;
			}
		}
	}

	void OnClick ()
	{
		value = !value;
	}
}

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UISlider : MonoBehaviour
{
	public float value;

	public float sliderValue {
		get { return value; }
		set { this.value = value; }
	}
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth;
	public float cellHeight = 100f;

	public void Reposition ()
	{
		int index = 0;
		foreach (Transform child in transform) {
			if (!child.gameObject.activeSelf) continue;
			// Each active child steps both one cellWidth right and one cellHeight down; NGUI's
			// grid lays children along one axis and wraps rows.
			child.localPosition = new Vector3 (index * cellWidth, -index * cellHeight, 0f);
			index++;
		}
	}
}

public class UIAnchor : MonoBehaviour
{
	public GameObject container;
}

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public float tweenFactor;
	bool m_forward = true;

	public void Play (bool forward)
	{
		m_forward = forward;
		enabled = true;
	}

	public void PlayForward ()
	{
		Play (true);
	}

	public void PlayReverse ()
	{
		Play (false);
	}

	public void ResetToBeginning ()
	{
		tweenFactor = m_forward ? 0f : 1f;
		Sample (tweenFactor, false);
	}

	public void Sample (float factor, bool isFinished)
	{
		tweenFactor = Mathf.Clamp01 (factor);
		OnUpdate (tweenFactor, isFinished);
	}

	void Update ()
	{
		float step = duration > 0f ? Time.unscaledDeltaTime / duration : 1f;
		float factor = tweenFactor + (m_forward ? step : -step);
		bool finished = m_forward ? factor >= 1f : factor <= 0f;
		Sample (factor, finished);
		if (finished) enabled = false;
	}

	protected abstract void OnUpdate (float factor, bool isFinished);
}

public class TweenHeight : UITweener
{
	public int from;
	public int to;

	protected override void OnUpdate (float factor, bool isFinished)
	{
		UIWidget widget = GetComponent<UIWidget> ();
		if (widget != null) widget.height = Mathf.RoundToInt (from + (to - from) * factor);
	}
}

public static class NGUITools
{
	public static void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive (state);
	}

	public static bool GetActive (GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}
}
