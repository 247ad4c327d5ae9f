/*
 * Tints a stage's background sprite white when unlocked, or lockedStageTint when locked, and turns
 * off its effects while locked. It passes the tint to MetaMapManager together with the stage's
 * first level name. While the stage is unlocked, Update keeps each effect active only when it is
 * near the camera's view.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaMapStageBackground : MonoBehaviour
{
	public string firstLevelSceneName = "level000";
	public List<GameObject> effects;	// Effects will disappear when off-screen
	public float effectWindowOffset;

	private bool _isStageUnlocked;
	private bool _isInitialized = false;
	public Color lockedStageTint = Color.magenta;
	
	// Interface function called by MetaMapManager. Enables/disables stage effects.
	public void SetIsUnlocked(bool isUnlocked)
	{
		// The first call always applies; later calls with an unchanged value return early.
		if (_isInitialized && _isStageUnlocked == isUnlocked) {
			return;
		}

		_isInitialized = true;
		_isStageUnlocked = isUnlocked;
		
		tk2dSprite sprite = this.GetComponent<tk2dSprite>();
		sprite.color = (_isStageUnlocked ? Color.white : lockedStageTint);

		// Unlocking does not switch effects back on here; once unlocked, Update sets their
		// visibility every frame.
		if (!_isStageUnlocked) {
			SetEffectsEnabled(false);
		}

		MetaMapManager.instance.UpdateNodeColors(sprite.color, firstLevelSceneName);
	}
	
	void Update()
	{
		if (_isStageUnlocked) {
			for (int count = effects.Count, i = 0; i < count; i++)
			{
				GameObject effect = effects[i];
				Vector3 worldPosition = effect.transform.position;
				Vector3 viewPosition = Camera.main.WorldToViewportPoint(worldPosition);
				// An effect stays active within half a screen above or below the viewport after
				// the offset. Viewport y 1.7 with offset -0.3 gives 1.4, so it stays on.
				float y = viewPosition.y + effectWindowOffset;
				effect.SetActive(y > -0.5f && y < 1.5f);
			}
		}
	}
	
	private void SetEffectsEnabled(bool val) {
		for (int count = effects.Count, i = 0; i < count; i++) {
			effects[i].SetActive(val);
		}
	}

}
