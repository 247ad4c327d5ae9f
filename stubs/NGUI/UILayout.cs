// Stand-in for NGUI's panels and layout helpers (UIPanel, UIGrid, UIScrollView, UIAnchor, UICamera, TweenScale, NGUITools): they hold their settings; the grid and the scale tween really move their objects.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public static readonly List<UIPanel> list = new List<UIPanel>();

	public int depth;
	public int startingRenderQueue = 3000;
	public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool repositionNow;

	// Lays the active children out in rows (or columns) of maxPerLine cells.
	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		int index = 0;
		for (int i = 0; i < transform.childCount; i++) {
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			int along = maxPerLine > 0 ? index % maxPerLine : index;
			int across = maxPerLine > 0 ? index / maxPerLine : 0;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(along * cellWidth, -across * cellHeight, child.localPosition.z)
				: new Vector3(across * cellWidth, -along * cellHeight, child.localPosition.z);
			index++;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public void ResetPosition() { }
}

public class UIAnchor : MonoBehaviour
{
	public bool runOnlyOnce = true;
}

public class UICamera : MonoBehaviour
{
	// Where the last press hit; the host sets it when it presses a point.
	public static RaycastHit lastHit;
}

// Plays from its start to its end scale over duration seconds each time it is enabled, then calls onFinished.
public class TweenScale : MonoBehaviour
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float _elapsed;

	void OnEnable() { _elapsed = 0f; }

	void Update()
	{
		_elapsed += Time.deltaTime;
		float f = duration > 0f ? Mathf.Clamp01(_elapsed / duration) : 1f;
		transform.localScale = from + (to - from) * f;
		if (f >= 1f) { enabled = false; EventDelegate.Execute(onFinished); }
	}
}

public static class NGUITools
{
	// Puts the object's panels in front of every other panel.
	public static void BringForward(GameObject go)
	{
		UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
		int max = 0;
		foreach (UIPanel panel in UIPanel.list)
			if (System.Array.IndexOf(panels, panel) < 0) max = Mathf.Max(max, panel.depth);
		foreach (UIPanel panel in panels) panel.depth += max + 1;
	}
}
