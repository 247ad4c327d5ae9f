// Stand-in for 2D Toolkit's UI item: raises OnDown on the engine's "OnPress"(true), OnUp and OnRelease on "OnPress"(false), and OnClick and OnClickUIItem on "OnClick"; the touch is placed at the item's screen position.
using System;
using UnityEngine;

public struct tk2dUITouch
{
	public Vector2 position;
}

// The "OnClick" message handler sits in a base class, because the item's event has that name.
public abstract class tk2dUIItemBase : MonoBehaviour
{
	protected void OnClick()
	{
		if (enabled) RaiseClick();
	}

	protected abstract void RaiseClick();
}

public class tk2dUIItem : tk2dUIItemBase
{
	public event Action OnDown;
	public event Action OnUp;
	public event Action OnClick;
	public event Action OnRelease;
	public event Action<tk2dUIItem> OnClickUIItem;

	tk2dUITouch _touch;

	public tk2dUITouch Touch { get { return _touch; } }

	public bool Press(tk2dUITouch touch, tk2dUIItem sentFromChild)
	{
		_touch = touch;
		if (OnDown != null) OnDown();
		return true;
	}

	void OnPress(bool isDown)
	{
		if (!enabled) return;
		Camera cam = Camera.main;
		var touch = new tk2dUITouch { position = cam != null ? (Vector2)cam.WorldToScreenPoint(transform.position) : Vector2.zero };
		if (isDown) {
			Press(touch, null);
			return;
		}
		_touch = touch;
		if (OnUp != null) OnUp();
		if (OnRelease != null) OnRelease();
	}

	protected override void RaiseClick()
	{
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
	}
}
