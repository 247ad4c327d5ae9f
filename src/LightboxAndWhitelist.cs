/*
 * Dims the screen behind chosen objects. CreateLightbox spawns a tinted background, raises
 * whitelisted objects above it and disables the box colliders of blacklisted ones, caching each
 * change so ClearLightbox can restore it. In NGUI mode the raise adds defaultDepth to every widget
 * under each whitelisted object; otherwise each object's local z is set one unit below the
 * background's. ClearLightbox must follow a CreateLightbox, because the restore reads the cached
 * arrays by index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LightboxAndWhitelist : MonoBehaviour
{
	public GameObject backgroundPrefab;
	/// <summary>
	/// Alpha of the black tint applied to whichever background sprite is kept.
	/// </summary>
	public float alpha = 0.7f;
	/// <summary>
	/// Added to widget depths when raising them and subtracted when restoring; also used as the
	/// depth of the NGUI background.
	/// </summary>
	public int defaultDepth;
	public bool useNGUI;
	GameObject[] _blacklistedObjects;
	GameObject[] _whitelistedObjects;
	GameObject _background;
	Vector3[] _originalPositions;
	
	// Outline system
	UIWidget[] _cachedWidgets;
	
	// Collider system
	bool[] _cachedColliderValues;

    public void CreateLightbox(GameObject[] whitelistedObjects, GameObject[] blacklistedObjects)
	{		
		_whitelistedObjects = whitelistedObjects;
		_blacklistedObjects = blacklistedObjects;
		
		_background = Instantiate(backgroundPrefab) as GameObject;
		
		//Configure the background to match the parent
		UI2DSprite bg = _background.GetComponentInChildren<UI2DSprite>();
		tk2dSprite bg2 = _background.GetComponentInChildren<tk2dSprite>();
		
		// The prefab must carry both sprite kinds, because only the one matching useNGUI stays
		// active and the other is hidden.
		if (useNGUI)
		{
			bg.depth = defaultDepth;
			bg2.gameObject.SetActive(false);
			bg.color = new Color(0, 0, 0, alpha);
		}
		else
		{
			bg.gameObject.SetActive(false);
			bg2.color = new Color(0, 0, 0, alpha);
		}
		
		WhitelistObjects();
		BlacklistObjects();
	}
	
	public void ClearLightbox()
	{
		// Without a background no lightbox is active, so repeated calls do nothing.
		if (_background == null)
		{
			return;
		}
		
		RemoveWhitelist();
		RemoveBlacklist();
		
		_whitelistedObjects = null;
		
		Destroy(_background);
		
		_background = null;
	}
	
	private void WhitelistObjects()
	{
		int count = _whitelistedObjects.Length;
		// Example: a background at z 0 puts the whitelisted objects at z -1.
		float backgroundDepth = _background.transform.localPosition.z - 1;
        
        _originalPositions = new Vector3[count];
	
        for (int i = 0; i < count; ++i)
        {
			GameObject target = _whitelistedObjects[i];
			
			//Cache the unadjusted position and then apply the uniform depth before beginning lightbox effect
			if (useNGUI)
			{
				UIWidget[] widgets = target.GetComponentsInChildren<UIWidget>(true);
				
				if (widgets != null)
				{
					//Cache everything
					if (_cachedWidgets != null)
					{
						//Allocate an array greater than the current cache array size
						UIWidget[] cache = (UIWidget[])_cachedWidgets.Clone();
						// The older cached widgets are copied after the new ones, so the cache
						// holds the widgets of every whitelisted object for the restore pass.
						_cachedWidgets = new UIWidget[cache.Length + widgets.Length];
						
						cache.CopyTo(_cachedWidgets, widgets.Length);
					}
					else
					{
						_cachedWidgets = new UIWidget[widgets.Length];
					}
					
					widgets.CopyTo(_cachedWidgets, 0);
					
					//Iterate through all returned outlines and move them into the proper depth
					int widgetCount = widgets.Length;
					for (int j = 0; j < widgetCount; ++j)
					{
						// Example: with defaultDepth 100, a widget at depth 5 becomes 105 and is
						// restored to 5.
						widgets[j].depth += defaultDepth;
					}
				}
				
			}
			else
			{
				Vector3 localPos = target.transform.localPosition;
			
				_originalPositions[i] = localPos;	
				
				localPos.z = backgroundDepth;
				
				target.transform.localPosition = localPos;
			}
        }
	}
	
    private void BlacklistObjects()
	{
		int count = _blacklistedObjects.Length;
		
		_cachedColliderValues = new bool[count];
		
		// Disable colliders now....
		for (int i = 0; i < count; ++i)
		{
			BoxCollider collider = _blacklistedObjects[i].GetComponent<BoxCollider>();
			
			// Each collider's original enabled state is kept at its index so RemoveBlacklist can
			// restore it exactly. Every blacklisted object needs a BoxCollider.
			_cachedColliderValues[i] = collider.enabled;
			
			collider.enabled = false;
		}
	}
	
	private void RemoveWhitelist()
	{	
		if (useNGUI)
		{
			//Restore the original depth of every cached widget
			if (_cachedWidgets != null)
			{
				int count = _cachedWidgets.Length;
				for (int i = 0; i < count; ++i)
				{
					_cachedWidgets[i].depth -= defaultDepth;
				}
			}
		}
		else
		{
			//Restore the cached positions
			int count = _whitelistedObjects.Length;
			
			for (int i = 0; i < count; ++i)
			{
				// Positions are restored by the same index used when caching them.
				_whitelistedObjects[i].transform.localPosition = _originalPositions[i];
			}
		}
		
		_originalPositions = null;
		_cachedWidgets = null;
	}
	
	private void RemoveBlacklist()
	{
		int count = _blacklistedObjects.Length;
		
		for (int i = 0; i < count; ++i)
		{
			BoxCollider collider = _blacklistedObjects[i].GetComponent<BoxCollider>();
			
			collider.enabled = _cachedColliderValues[i];
		}
		
		_cachedColliderValues = null;
	}
}
