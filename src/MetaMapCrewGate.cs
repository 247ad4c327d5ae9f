/*
 * Drives one crew gate on the map, a clickable node whose look and clickability follow a state
 * pulled from CrewGateManager for its unlockedLevelName. UpdateCrewGate fetches that state and
 * UpdateVisualState applies it to the visibility, the collider, the friend slots, the locked and
 * unlocked sprites and the stage background. Pan gesture events are passed on to the map
 * background and also set _panning, so a drag over the gate does not count as a click. Friend
 * profile pictures show only while logged in to Facebook and while the persisted crew gate is this
 * gate and still incomplete; each picture loads asynchronously and is matched back to its slot by
 * ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TouchScript.Gestures.TransformGestures;

public class MetaMapCrewGate : MetaMapClickable 
{
	public enum CrewGateState
	{
		Hidden = 0,
		Locked = 1,
		Ready = 2,
		Complete = 3,
		/// <summary>
		/// Has no explicit value, so it takes 4.
		/// </summary>
		Invalid
	}
	
	public string requiredLevelName;
	public string unlockedLevelName;
	public bool isCrewGateFree;
	public string crewGateTitle;
	public string crewGateFlavorTextUpper;
	public string crewGateFlavorTextLower;
    public GameObject[] friendObjects;
	public GameObject[] friendProfilePics;
	public Texture bjornTexture;
	public GameObject lockedGateSprite;
	public GameObject unlockedGateSprite;

	public float fadeTweenDuration = 3.0f;

	/// <summary>
	/// Stays Locked until the first UpdateCrewGate call reads the real state.
	/// </summary>
	private CrewGateState _state = CrewGateState.Locked;
	/// <summary>
	/// The stored crew gate friend IDs are subtracted from this in GetEmptyFriendSlotCount.
	/// </summary>
	private int _minRequiredCrewGateFriends = 3;	// Initial base requirement (w/o friends used)
    /// <summary>
    /// Set in OnDestroy so picture callbacks that arrive late skip the renderers.
    /// </summary>
    private bool _destroyed;
	/// <summary>
	/// True from a Changed pan with at least one pointer until the pan ends, is cancelled or fails;
	/// while it is true, ProcessClick does nothing.
	/// </summary>
	private bool _panning;
	private BoxCollider _collider;
	/// <summary>
	/// Zero means no fade is running; otherwise it holds the Time.time at which the locked sprites
	/// began fading.
	/// </summary>
	private float _fadeTweenStartTime;

	protected override void Awake()
	{
		_collider = GetComponent<BoxCollider>();

		TransformGesture panGesture = GetComponent<TransformGesture>();
		panGesture.StateChanged += OnPan;

		base.Awake();
	}
	
	private void Start()
	{
		SharedManagers.facebookManager.OnLoginChanged += RefreshFriendPics;
		// The event fires only on later changes, so the current login state is applied once here.
		RefreshFriendPics(SharedManagers.facebookManager.IsFBLoggedIn());
	}
	
	private void OnDestroy()
    {
		SharedManagers.facebookManager.OnLoginChanged -= RefreshFriendPics;
        _destroyed = true;
    }

	protected override tk2dUIItem GetUIItem()
	{
		return GetComponent<tk2dUIItem>();
	}

	/// <summary>
	/// Every pan state goes to the background controller so that dragging over the gate still
	/// scrolls the map; if the manager is not initialized, only the local flag changes.
	/// </summary>
	private void OnPan(object sender, TouchScript.Gestures.GestureStateChangeEventArgs e)
	{
		if(MetaMapManager.IsInitialized())
		{
			MetaMapManager.instance.backgroundController.OnPanStateChanged(sender, e);
		}

		TransformGesture panGesture = (TransformGesture)sender;

		if((e.State == TouchScript.Gestures.Gesture.GestureState.Changed) && (panGesture.ActivePointers.Count >= 1))
		{
			_panning = true;
		}
		else if(e.State == TouchScript.Gestures.Gesture.GestureState.Ended || e.State == TouchScript.Gestures.Gesture.GestureState.Cancelled || e.State == TouchScript.Gestures.Gesture.GestureState.Failed)
		{
			_panning = false;
		}
	}
	
	public override void ProcessClick()
	{
		if(_panning)
		{
			return;
		}

		string eventType = "MAP_NODE";
		MetricsManager.SendPELBERIXCustomEvents("2646", eventType);
		
		CrewGateManager crewGateManager = CrewGateManager.instance;
		crewGateManager.ShowCrewGateDialog(unlockedLevelName, crewGateTitle, crewGateFlavorTextUpper, crewGateFlavorTextLower);
	}
	
	/// <summary>
	/// Gives 0 unless the state is Ready, and 1 for a free gate; otherwise it gives the requirement
	/// minus the stored IDs, e.g. 3 - 1 = 2, and the subtraction is not clamped.
	/// </summary>
	public int GetEmptyFriendSlotCount()
	{
		int emptySlots = 0;

		if(_state == CrewGateState.Ready)
		{
			if(isCrewGateFree)
			{
				emptySlots = 1;
			}
			else
			{
				// We should have this many friends (_minRequiredCrewGateFriends) - existing crew gate friends = Free Slots
                emptySlots = _minRequiredCrewGateFriends - PersistedDataManager.instance.GetCrewGateFacebookIDs().Count;
			}
		}
		
		return emptySlots;
	}

	public void UpdateCrewGate()
	{
		// The old state is kept so that UpdateSprites can spot the Ready to Complete change.
		CrewGateState prevState = _state;
		_state = CrewGateManager.instance.GetCrewGateState(unlockedLevelName);
		UpdateVisualState(prevState);
    }

	private void UpdateVisualState(CrewGateState prevState)
	{
		// Only Hidden deactivates the whole object; the collider and the friend objects are live
		// only in Ready.
		gameObject.SetActive(_state != CrewGateState.Hidden);

		_collider.enabled = _state == CrewGateState.Ready;
		SetFriendObjectsActive(_state == CrewGateState.Ready);
		UpdateSprites(prevState);

		MetaMapManager.instance.UpdateStageBackground(unlockedLevelName, _state == CrewGateState.Complete);

		if (_state == CrewGateState.Ready)
		{
			RefreshFriendPics(SharedManagers.facebookManager.IsFBLoggedIn());
		}
	}

	/// <summary>
	/// While a fade runs, this only clears the start time once the duration has passed, e.g. a
	/// start at 10.0 with a duration of 3 is cleared on a call at 13.5 but not at 12.0. A change
	/// from Ready to Complete starts fading the locked children instead of hiding them. Any other
	/// case shows the locked sprite just for Locked or Ready.
	/// </summary>
	private void UpdateSprites(CrewGateState prevState)
	{
		if(_fadeTweenStartTime > 0.0f)
		{
			if(Time.time - _fadeTweenStartTime >= fadeTweenDuration)
			{
				_fadeTweenStartTime = 0.0f;
			}
		}
		else if(prevState == CrewGateState.Ready && _state == CrewGateState.Complete)
		{
			tk2dSprite[] lockedGateSprites = lockedGateSprite.GetComponentsInChildren<tk2dSprite>();
			foreach(tk2dSprite lockedChild in lockedGateSprites)
			{
				EffectManager.FadeSprite(lockedChild, fadeTweenDuration);
			}

			_fadeTweenStartTime = Time.time;
		}
		else
		{
			lockedGateSprite.SetActive(_state == CrewGateState.Locked || _state == CrewGateState.Ready);
		}

		unlockedGateSprite.SetActive(_state == CrewGateState.Ready);
	}

    private void SetFriendObjectsActive(bool active)
    {
        int crewGateSpriteCount = friendObjects.Length;
		for(int i = 0; i < crewGateSpriteCount; ++i)
        {
            friendObjects[i].SetActive(active);
        }
    }

    private void RefreshFriendPics(bool isFBLoggedIn)
    {
        // Any gate other than the persisted crew gate, or a completed one, hides its pictures.
        if (isFBLoggedIn && ((PersistedDataManager.instance.GetCrewGateName() == unlockedLevelName) && !PersistedDataManager.instance.IsCrewGateCompleted()))
        {
            SetFBFriendPics();
        }
        else
        {
            HideFBFriendPics();
        }
    }

    private void SetFBFriendPics()
    {
        FacebookManager facebookManager = SharedManagers.facebookManager;
        List<string> crewGateFBIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
        int picCount = friendProfilePics.Length;
        // With 3 slots and 2 IDs, two pictures load and the third slot is hidden; with 5 IDs, only
        // the first 3 load.
        int activePicCount = Math.Min(friendProfilePics.Length, crewGateFBIDs.Count);

        for (int i = 0; i < activePicCount; ++i)
        {
            friendProfilePics[i].SetActive(true);

            string fbid = crewGateFBIDs[i];
            // The load is asynchronous; SetFriendPicTexture finds the slot again by ID.
            facebookManager.LoadFriendPicture(fbid, SetFriendPicTexture);
        }

        // Hide inactive pics for unused slots
        for (int i = activePicCount; i < picCount; ++i)
        {
            friendProfilePics[i].SetActive(false);
        }
    }

    private void HideFBFriendPics()
    {
        int picCount = friendProfilePics.Length;
        for (int i = 0; i < picCount; ++i)
        {
            friendProfilePics[i].SetActive(false);
        }
    }

	private void SetFriendPicTexture(string fbid, Texture texture)
	{
		if (_destroyed)
		{
			return;
		}
        
        var crewGateFBIDs = PersistedDataManager.instance.GetCrewGateFacebookIDs();
        // The slot is looked up when the picture arrives, so the texture goes to the ID's current
        // position; IDs that are gone or lie past the last slot are dropped.
        int index = crewGateFBIDs.IndexOf(fbid);

        if (index > -1 && index < friendProfilePics.Length)
			friendProfilePics[index].GetComponent<Renderer>().material.mainTexture = texture;
	}
}
