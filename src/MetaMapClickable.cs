/*
 * Turns tk2dUIItem input into ProcessClick calls. A direct click goes through OnClick, and a press
 * released one frame later at the same spot goes through it as a fallback. Subclasses must supply
 * the item through GetUIItem, since Awake subscribes to it without a null check.
 */
using UnityEngine;

public class MetaMapClickable : MonoBehaviour
{
		private tk2dUIItem _uiItem = null;
		private int _pressFrame = 0;
		private Vector2 _pressLocation = Vector2.zero;

		private int _lastClickedFrame = -1;

		protected virtual void Awake ()
		{
				_uiItem = GetUIItem ();
				_uiItem.OnClick += OnClick;
				_uiItem.OnDown += OnDown;
				_uiItem.OnRelease += OnRelease;
		}

		private void OnClick ()
		{
				// Multi-touch is ignored, and so is any click within five frames of the last one.
				// This also stops the release fallback from firing twice alongside the item's own
				// click.
				if ((Input.touches.Length <= 1) && (Time.frameCount - _lastClickedFrame > 5)) {
						_lastClickedFrame = Time.frameCount;
						ProcessClick ();		
				}
		}

		protected virtual tk2dUIItem GetUIItem ()
		{
				return null;
		}

		public virtual void ProcessClick ()
		{
		}

		private void OnDown ()
		{
				if (_uiItem != null) {
						_pressLocation = _uiItem.Touch.position;
				}
				_pressFrame = Time.frameCount;
		}

		private void OnRelease ()
		{
				Vector2 releaseLocation = Vector2.one;
				if (_uiItem != null) {
						releaseLocation = _uiItem.Touch.position;
				}
				int releaseFrame = Time.frameCount;
			
				// The release must land within 0.01 of the press position, exactly one frame after
				// the press.
				if (((releaseLocation - _pressLocation).magnitude < 0.01f) && (releaseFrame - _pressFrame == 1)) {
						OnClick ();
				}
		}
}
