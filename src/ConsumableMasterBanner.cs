using System;
using UnityEngine;

/// <summary>
/// The banner of the intro dialog that reminds the player of a master they hold credits for; tapping it
/// selects that master.
/// </summary>
public class ConsumableMasterBanner : MonoBehaviour {
	public UILabel masterNameLabel;
	public UISprite portraitSprite;

	private Action _onSelect;

	public void Setup(MasterPower masterPower, Action onSelect) {
		_onSelect = onSelect;
		masterNameLabel.text = masterPower.GetLocalizedName();
		portraitSprite.atlas = masterPower.portraitAtlas;
		portraitSprite.spriteName = masterPower.powerPreviewSprite;
	}

	private void OnClick() {
		if (_onSelect != null) {
			_onSelect();
		}
		Destroy(gameObject);
	}
}
