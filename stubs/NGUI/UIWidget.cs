// Stand-in for NGUI's widgets (UIWidget, UISprite, UI2DSprite, UITexture, UILabel): they hold what is set on them; nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UIDrawCall
{
	public int renderQueue = 3000;
}

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;
	public Pivot pivot = Pivot.Center;
	public UIDrawCall drawCall;

	public float alpha {
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}

	public float aspectRatio {
		get { return height == 0 ? 1f : (float)width / height; }
		set { if (value > 0f) height = Mathf.RoundToInt(width / value); }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// Fraction of the size that lies left of and below the pivot.
	protected Vector2 PivotOffset {
		get {
			int p = (int)pivot;
			return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
		}
	}

	// Bottom-left, top-left, top-right, bottom-right, in world space.
	public Vector3[] worldCorners {
		get {
			Vector2 o = PivotOffset;
			float x0 = -o.x * width, y0 = -o.y * height, x1 = x0 + width, y1 = y0 + height;
			Transform t = transform;
			return new[] {
				t.TransformPoint(new Vector3(x0, y0, 0f)), t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)), t.TransformPoint(new Vector3(x1, y0, 0f))
			};
		}
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	public float fillAmount = 1f;

	// The atlas entry for spriteName; where the atlas holds no such art, a blank square.
	public UISpriteData GetAtlasSprite()
	{
		UISpriteData data = atlas != null ? atlas.GetSprite(spriteName) : null;
		return data ?? new UISpriteData { name = spriteName, width = height, height = height };
	}
}

public class UI2DSprite : UIWidget
{
	public Sprite sprite2D;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	public string text = "";
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public Color gradientBottom = Color.white;

	static readonly Regex Markup = new Regex(@"\[url=([^\]]*)\]|\[/url\]|\[[^\]]*\]");

	// Lays the visible characters out evenly on one line across the label and returns the link
	// ([url=...]) under the given world point, or null.
	public string GetUrlAtPosition(Vector3 worldPos)
	{
		var urls = new List<string>();
		string url = null;
		int last = 0;
		string source = text ?? "";
		foreach (Match m in Markup.Matches(source)) {
			for (int i = last; i < m.Index; i++) urls.Add(url);
			last = m.Index + m.Length;
			if (m.Groups[1].Success) url = m.Groups[1].Value;
			else if (m.Value == "[/url]") url = null;
		}
		for (int i = last; i < source.Length; i++) urls.Add(url);
		if (urls.Count == 0 || width <= 0) return null;
		float x = transform.InverseTransformPoint(worldPos).x + PivotOffset.x * width;
		int index = Mathf.FloorToInt(x / width * urls.Count);
		return index >= 0 && index < urls.Count ? urls[index] : null;
	}
}
