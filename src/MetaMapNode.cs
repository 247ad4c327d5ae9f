/*
 * Drives one level node on the meta map. In play mode it reads persisted progress to pick the
 * locked or unlocked sprite set, show earned stars and show the secret peg marker; in the editor
 * it previews the look from alwaysUnlocked and nodeType. A click is ignored during a pan, may open
 * the no-replay or life bank dialog, and otherwise sets a flag that LateUpdate turns into a level
 * load. Friend pictures share one list filled by CreateFriendIndicator, AddPlayerIndicatorToList
 * and AddNonDisplayedFriend. Clicking one tweens the group between a collapsed stack and an
 * expanded row, which collapses again on a timer.
 */
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

/// <summary>
/// Lets the node's callbacks run outside play mode, so UpdateState keeps an editor branch that
/// reads no persisted data.
/// </summary>
[ExecuteInEditMode]
public class MetaMapNode : MetaMapClickable
{
	/// <summary>
	/// State of the friend picture group; while Tweening, clicks are ignored until the tween on
	/// index 0 reports completion.
	/// </summary>
	private enum FriendPicsState
	{
		Collapsed,
		Tweening,
		Expanded
	}
	private const string MoreFriendsStringID = "MetaMapFriendIndicatorMoreFriends";

    // parameters specific to this level
	public bool alwaysUnlocked = false; // For debug purposes, all nodes must be completed successively
	public string text; // Set to null in order to have two-line text, leave whitespace in order to have one-line text

    public string levelSceneName;
	/// <summary>
	/// When true and the final level of this node's series is already completed, a click spawns
	/// cannotReplayDialog instead of loading.
	/// </summary>
	public bool cannotReplay = false;
	public GameObject cannotReplayDialog = null;

	[SerializeField]
	private MetaMapNodeType _nodeType;
	/// <summary>
	/// Assigning a different type re-runs UpdateSprites at once; assigning the same value does
	/// nothing.
	/// </summary>
	public MetaMapNodeType nodeType {
		get { return _nodeType; }
		set {
			if (value != _nodeType) {
				_nodeType = value;
				UpdateSprites();
			}
		}
	}

	// references to child objects
	public GameObject lockedSprite;
    public GameObject unlockedSprite;
	public GameObject secretPegSprite;
    public tk2dSprite lockedButtonSprite;
    public tk2dSprite unlockedButtonUpSprite;
    public tk2dSprite unlockedButtonDownSprite;
	public tk2dTextMesh textMesh;
	public GameObject[] starSprites;
	public string openURLOnClick;
	public GameObject friendPicPrefab;
	public GameObject expandedFriendPicPrefab;
	/// <summary>
	/// Checked against the full list count, which also includes the player indicator and the "more
	/// friends" picture.
	/// </summary>
	public int maxFriendsDisplayed;
	public float FriendPicXOffsetExpanded = 1.75f;
	/// <summary>
	/// Per-index step while collapsed: with 1/6 on both axes, the picture at index 3 sits 0.5
	/// sideways and 0.5 up from the first.
	/// </summary>
	public float FriendPicXOffsetCollapsed = 1.0f/6.0f;
	public float FriendPicYOffsetCollapsed = 1.0f/6.0f;
	/// <summary>
	/// Each picture sits this much further along z per index, so the stack keeps a fixed depth
	/// order; tweens only move x and y.
	/// </summary>
	public float FriendPicZOffset = 0.001f;
	public float FriendPicTweenTime = 1.0f/3.0f;
	/// <summary>
	/// Seconds an expanded group stays open before OnFriendPicClick is invoked to collapse it.
	/// </summary>
	public float timeToCollapseFriendIndicators = 2.0f;

    // data management
	private int _additionalFriends = 0;
	private bool _locked = true;
	/// <summary>
	/// -1 means not looked up yet; GetLevelSceneIndex fills it on first use.
	/// </summary>
	private int _levelSceneIndex = -1;
	/// <summary>
	/// Set by ProcessClick and consumed by the next LateUpdate, which clears it before loading.
	/// </summary>
	private bool _loadLevel = false;
	private List<GameObject> _friendPics = null;
	private FriendPicsState _friendPicsState = FriendPicsState.Collapsed;
	/// <summary>
	/// True while a drag is in progress; ProcessClick ignores clicks while it is set.
	/// </summary>
	private bool _panning = false;

	
	private void Start()
	{
		UpdateState();

		TapGesture tapGesture = lockedSprite.GetComponent<TapGesture>();
		BoxCollider tapCollider = lockedSprite.GetComponent<BoxCollider>();

		TransformGesture lockedTransform = lockedSprite.GetComponent<TransformGesture>();
		// Both sprites forward pan gestures, so the map can be dragged starting on a node whether
		// it is locked or not.
		lockedTransform.StateChanged += OnPan;

		TransformGesture unlockedTransform = unlockedSprite.GetComponent<TransformGesture>();
		unlockedTransform.StateChanged += OnPan;
		
		// The locked sprite's tap gesture and collider are switched off, so only pans register
		// there; clicks come through the unlocked sprite's tk2dUIItem returned by GetUIItem.
		tapGesture.enabled = false;
		tapCollider.enabled = false;
	}

	private void OnPan(object sender, GestureStateChangeEventArgs e)
	{
		// Every pan state change is first passed to the map background so the map scrolls; the
		// guard skips this until the manager is initialized.
		if (MetaMapManager.IsInitialized())
		{
			MetaMapManager.instance.backgroundController.OnPanStateChanged(sender, e);
		}

		TransformGesture transformGesture = (TransformGesture)sender;

		// Only a Changed state with a pointer down sets the flag; any ending state clears it, and
		// other states leave it as it was.
		if (e.State == Gesture.GestureState.Changed && transformGesture.ActivePointers.Count >= 1)
		{
			_panning = true;
		}
		else if (e.State == Gesture.GestureState.Ended || e.State == Gesture.GestureState.Cancelled || e.State == Gesture.GestureState.Failed)
		{
			_panning = false;
		}
	}

	protected override tk2dUIItem GetUIItem()
	{
		return unlockedSprite.GetComponent<tk2dUIItem>();
	}

	private bool IsBlockedByCrewGate() {
		PersistedDataManager pdm = PersistedDataManager.instance;
		// Blocked only if this level is the current crew gate, that gate is not completed, and the
		// gate is enabled for this level.
		return pdm.GetCrewGateName() == levelSceneName && !pdm.IsCrewGateCompleted() && CrewGateManager.instance.IsCrewGateEnabled(levelSceneName);
	}

	public static bool ShowStarsForSeriesLevel(string levelName) {
		return levelName == "level200a" || levelName == "level204a";
	}
	
	public void UpdateState()
	{
		if (Application.isPlaying)
		{
			PersistedDataManager pdm = PersistedDataManager.instance;

			// alwaysUnlocked overrides a locked result and also writes the unlock to persisted
			// data and saves, so the level stays unlocked afterward.
			bool locked = pdm.IsLevelLocked(levelSceneName) || IsBlockedByCrewGate();
			if (locked && alwaysUnlocked)
			{
				locked = false;
				pdm.UnlockLevel(levelSceneName);
				pdm.Save();
			}
			SetLocked(locked);
			
			if (nodeType != MetaMapNodeType.BossBattle || ShowStarsForSeriesLevel(levelSceneName)) {
				// Stars are capped by the number of star sprites: 5 earned with 3 sprites turns on
				// 3. Stars beyond the earned count are not switched off here.
				int numStarsAchieved = Mathf.Min(starSprites.Length, PersistedDataManager.instance.GetLevelMaxStars(levelSceneName));
				for (int i = 0; i < numStarsAchieved; i++)
				{
					starSprites[i].SetActive(true);
				}
			}
			secretPegSprite.SetActive(PersistedDataManager.instance.IsSecretPegFoundOnLevel(levelSceneName));
		}
		else
		{
			// Outside play mode no persisted data is read: the preview is locked unless
			// alwaysUnlocked is set, and the sprites are refreshed for the current nodeType.
			SetLocked(!alwaysUnlocked);
			UpdateSprites();
		}
	}

	public void UpdateSprites() {
		// All three button sprites must be assigned; otherwise an error is logged and nothing
		// changes.
		if (lockedButtonSprite == null || unlockedButtonDownSprite == null || unlockedButtonUpSprite == null) {
			Debug.LogError("no sprites set for " + name);
			return;
		}

		// Local offsets for the button sprites; boss battle nodes replace both y values with one
		// shared value.
		Vector3 lockedOffset = new Vector3(0.0f, 0.1819607f, -0.1f);
		Vector3 unlockedOffset = new Vector3(0.0f, 0.05820611f, -0.1f);

		string prefix = string.Empty;
		// Each type maps to a sprite-name prefix. EggHatcher gives egg, so the sprites become
		// eggLocked, eggUnlockedButtonGlow and eggUnlockedButton. A type without a case logs an
		// error and leaves the sprites as they were.
		switch (_nodeType) {
			case MetaMapNodeType.BossBattle: prefix = "bossBattle"; lockedOffset.y = unlockedOffset.y = 0.08004284f; break;
			case MetaMapNodeType.CuratedRandomness: prefix = "curated"; break;
			case MetaMapNodeType.EggHatcher: prefix = "egg"; break;
			case MetaMapNodeType.GemDrop: prefix = "gem"; break;
			case MetaMapNodeType.OrangePeg: prefix = "orangePeg"; break;
			case MetaMapNodeType.StyleShot: prefix = "styleShot"; break;
			case MetaMapNodeType.ClearAllPegs: prefix = "clearPegs"; break;
			default: Debug.LogError("Sprites not specified for " + _nodeType + ". Please update MetaMapNode.UpdateSprites()"); return;
		}
		
		lockedButtonSprite.SetSprite(prefix + "Locked");

		unlockedButtonDownSprite.SetSprite(prefix + "UnlockedButtonGlow");
		unlockedButtonUpSprite.SetSprite(prefix + "UnlockedButton");

		lockedButtonSprite.transform.localPosition = lockedOffset;

		unlockedButtonDownSprite.transform.localPosition = unlockedButtonUpSprite.transform.localPosition = unlockedOffset;
	}

    public void SetLocked(bool newValue) 
	{
        _locked = newValue;

        lockedSprite.SetActive(_locked);
        unlockedSprite.SetActive(!_locked);

        // The label text is pushed to the mesh only when unlocked; a locked node hides the mesh
        // instead.
        if (!_locked) {
            textMesh.text = text;
            textMesh.Commit();
        }

        textMesh.gameObject.SetActive(!_locked);
    }

	public void SetLockedButtonTint(Color tint)
	{
		tk2dSprite[] lockBody = lockedSprite.GetComponentsInChildren<tk2dSprite>();
		for (int i = 0, count = lockBody.Length; i < count; i++) {
			lockBody[i].color = tint;
		}
	}

    // called from unlocked sprite's tk2dUIItem.onClick event.
    public 
    override void ProcessClick()
	{
		// A click that ends a drag across the map is ignored, so panning does not start a level.
		if (_panning)
		{
			return;
		}

		MetaMapManager metaMapManager = MetaMapManager.instance;

		//Telemetry
		string uiLocation = "MAP_NODE";
		MetricsManager.SendPELBERIXCustomEvents("2646", uiLocation, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

		// No-replay nodes check the last level of their series; once that level is completed, the
		// dialog is shown and nothing loads.
		if (cannotReplay) {
			string finalLevelInSeries = SharedManagers.levelManager.GetFinalLevelInSeries(levelSceneName);
			if (SharedManagers.levelManager.HasCompletedLevel(finalLevelInSeries)) {
				Instantiate(cannotReplayDialog);
				return;
			}
		}

		// With a life available the load is only flagged and the music switches to a loading
		// state, a separate one for boss battles. Otherwise the life bank dialog opens with the
		// same location tag sent to telemetry.
		if (LifeManager.instance.CanPlayLevel(levelSceneName)) {
			// We can't call LoadLevel directly here because we're in the middle of a tk2dUIItem.onClick event
			// and calling LoadLevel will cause an error, as it tries to reset tk2dUIItem's state (to not pressed)
			// and remove the item from the ScreenUIItems list.
			// Instead, set _loadLevel = true and deal with the LoadLevel call in MetaMapNode.LateUpdate.
			_loadLevel = true;
			
			MusicManager mm = GameObject.FindGameObjectWithTag("SoundEngine").GetComponent<MusicManager>();
			if (nodeType == MetaMapNodeType.BossBattle) {
				mm.BossBattleMusicState(SoundManager.AudioStates.Boss_Loading_Level);
			} else {
				mm.UpdateMusicState(SoundManager.AudioStates.LoadingLevel);
			}
			
		} else {
			metaMapManager.uiController.ShowLifeBankDialog(uiLocation);
		}
	}

    private void LateUpdate()
    {
        if (_loadLevel)
        {
            // Cleared first, so each click loads at most once.
            _loadLevel = false;

			LevelManager lm = SharedManagers.levelManager;

			string finalLevelSceneName = this.levelSceneName;
			// For a series level not yet completed, the level to load is offset from this node's
			// index by the persisted series position. Node index 40 with series index 2 loads the
			// level at index 42.
			if (lm.isLevelInSeries(finalLevelSceneName) && !lm.HasCompletedLevel(finalLevelSceneName)) {
				//Get which level scene we're going to next in the boss battle series
				int bossBattleCurrentSeriesIndex = PersistedDataManager.instance.GetBossBattleCurrentSeriesIndex();
				int lastLevelIndex = lm.GetLevelIndex(levelSceneName) + bossBattleCurrentSeriesIndex;
				finalLevelSceneName = lm.GetLevelSceneName(lastLevelIndex);
			}

			// The node's UI item is pressed before LoadLevel; a level that is not yet available
			// gets a loading dialog instead.
			if (lm.IsLevelAvailable(finalLevelSceneName))
			{
				tk2dUIItem uiItem = unlockedSprite.GetComponent<tk2dUIItem>();
				uiItem.Press(uiItem.Touch, null);
				lm.LoadLevel(finalLevelSceneName);
			}
			else
			{
				MetaMapManager.instance.ShowLoadingDialog(finalLevelSceneName);
			}

			// The URL opens after either branch whenever the string is non-empty.
			if (openURLOnClick != null && openURLOnClick.Length > 0)
			{
				Application.OpenURL (openURLOnClick);
			}
        }
    }

	public int GetLevelSceneIndex()
	{
		// Looked up once and cached; a negative result is not cached, so the lookup repeats on the
		// next call.
		if (_levelSceneIndex < 0)
		{
			_levelSceneIndex = SharedManagers.levelManager.GetLevelIndex(levelSceneName);
		}
		return _levelSceneIndex;
	}
	
	// Called from OnFacebookQueryComplete
	public GameObject CreateFriendIndicator()
	{
		// Past the cap, the friend is counted into the "more friends" picture and null is
		// returned, so callers must handle null.
		if (!CanShowAnotherFriend())
		{
			AddNonDisplayedFriend();
			return null;
		}
		else
		{
			// A picture added to an empty list uses friendPicPrefab; every later one uses
			// expandedFriendPicPrefab.
			GameObject picPrefab = (_friendPics == null || _friendPics.Count == 0) ? friendPicPrefab : expandedFriendPicPrefab;
			GameObject friendIndicator = Instantiate(picPrefab) as GameObject;
			AddFriendPic(friendIndicator.GetComponent<MetaMapFriendIndicator>());
			return friendIndicator;
		}
	}
	
	private bool CanShowAnotherFriend()
	{
		if (_friendPics == null)
		{
			return true;
		}
		return _friendPics.Count < maxFriendsDisplayed;
	}
	
	private void AdjustFriendPicPositionAndAddToList(GameObject friendPic)
	{
		Transform transform = friendPic.transform;
		Vector3 position = transform.localPosition;
		Vector3 scale = transform.localScale;
		// Setting parent keeps the world position, so the prefab's local position and scale are
		// reapplied to make them relative to the node.
		transform.parent = this.gameObject.transform;
		transform.localPosition = position;
		transform.localScale = scale;
		
		// The index is taken before Add, so the first picture gets no offset and each later one is
		// spaced by the current state's step.
		int index = _friendPics.Count;
		_friendPics.Add(friendPic.gameObject);

		position.x += GetFriendPicOffsetX(index, _friendPicsState);
		position.y += GetFriendPicOffsetY(index, _friendPicsState);
		position.z += FriendPicZOffset * index;
		transform.localPosition = position;
	}
	
	public void AddNonDisplayedFriend()
	{
		_additionalFriends++;
		
		GameObject friendPic;
		// The first overflow friend gets its own picture appended to the list. Later ones reuse
		// the last list entry as that picture and only update its count text; the third extra
		// friend sets {COUNT} to 3.
		if (_additionalFriends == 1)
		{
			friendPic = Instantiate(expandedFriendPicPrefab) as GameObject;
			AdjustFriendPicPositionAndAddToList(friendPic);
		}
		else
		{
			friendPic = _friendPics[_friendPics.Count - 1];
		}
		
		MetaMapFriendIndicator friendIndicator = friendPic.GetComponent<MetaMapFriendIndicator>();
		// Hiding the placeholder and showing the text turns the indicator into a count label.
		friendIndicator.picPlaceholder.SetActive(false);
		friendIndicator.text.gameObject.SetActive(true);
		friendIndicator.text.text = SharedManagers.localizationManager.GetLocalizedString(MoreFriendsStringID,
			new Dictionary<string, string> {{ "{COUNT}", _additionalFriends.ToString() }});
		friendIndicator.text.Commit();
	}

	// Called from OnFacebookQueryComplete
	public void AddPlayerIndicatorToList(GameObject indicator)
	{
		// The player indicator goes to index 0, ahead of friend pictures, and is not repositioned
		// here; adding it again is ignored.
		if (_friendPics == null)
		{
			_friendPics = new List<GameObject>();	// Initialize _friendPics because this might be called first
		}
		else if(_friendPics.Contains(indicator))
		{
			return;
		}
		
		_friendPics.Insert(0, indicator);
	}
	
	public void RemovePlayerIndicatorFromList(GameObject indicator)
	{
		if (_friendPics != null)
		{
			_friendPics.Remove(indicator);
		}
	}

	public void AddFriendPic(MetaMapFriendIndicator friendPic)
	{
		// Duplicates are ignored. A new picture is positioned and added, and OnFriendPicClick is
		// hooked to its placeholder's click, which RemoveFriendPic undoes.
		if (_friendPics == null)
		{
			_friendPics = new List<GameObject>();	// Initialize _friendPics because this might be called first
		}
		else if(_friendPics.Contains(friendPic.gameObject))
		{
			return;
		}
		
		AdjustFriendPicPositionAndAddToList(friendPic.gameObject);

		tk2dUIItem uiItem = friendPic.picPlaceholder.GetComponent<tk2dUIItem>();
		uiItem.OnClick += OnFriendPicClick;
	}
	
	private float GetFriendPicOffsetX(int index, FriendPicsState state)
	{
		float offsetX = 0.0f;
		if (state == FriendPicsState.Collapsed)
		{
			offsetX = FriendPicXOffsetCollapsed * index;
		}
		else
		{
			offsetX = FriendPicXOffsetExpanded * index;
		}
		
		// Offsets are mirrored for nodes right of world x = 0, so the row grows toward x = 0.
		// Index 2 expanded gives 3.5, or -3.5 on the right side.
		if (transform.position.x > 0.0f)
		{
			offsetX *= -1.0f;
		}
		
		return offsetX;
	}
	
	private float GetFriendPicOffsetY(int index, FriendPicsState state)
	{
		float offsetY = 0.0f;
		// Only the collapsed stack steps vertically; the expanded row stays on one y.
		if (state == FriendPicsState.Collapsed)
		{
			offsetY = FriendPicYOffsetCollapsed * index;
		}
		return offsetY;
	}

	public void RemoveFriendPic(GameObject friendPic)
	{
		MetaMapFriendIndicator indicator = friendPic.GetComponent<MetaMapFriendIndicator>();
		tk2dUIItem uiItem = indicator.picPlaceholder.GetComponent<tk2dUIItem>();
		uiItem.OnClick -= OnFriendPicClick;
		
		// Only removes the picture from the list; the object itself is not destroyed here.
		_friendPics.Remove(friendPic);
	}
	
	public void OnFriendPicClick()
	{
		// A group of one picture never tweens. From Collapsed the group expands, and from Expanded
		// it collapses.
		if (_friendPicsState != FriendPicsState.Tweening)
		{
			int numFriends = _friendPics.Count;
			if (numFriends > 1)
			{
				for (int i = 0; i < numFriends; i++)
				{
					DoFriendPicTween(i);
				}
				_friendPicsState = FriendPicsState.Tweening;
			}
		}
	}
	
	private void DoFriendPicTween(int index)
	{
		GameObject friendPic = _friendPics[index];
		
		// Targets are the node's world position plus the target state's offset, so each picture
		// moves to an absolute spot rather than by a delta.
		bool expanding = _friendPicsState == FriendPicsState.Collapsed;
		Vector3 newPosition = transform.position;
		
		if (expanding)
		{
			float offsetX = GetFriendPicOffsetX(index, FriendPicsState.Expanded);
			float offsetY = GetFriendPicOffsetY(index, FriendPicsState.Expanded);
			newPosition.x += offsetX;
			newPosition.y += offsetY;
		}
		else
		{
			// Collapsing cancels the pending timed collapse; otherwise that later call would find
			// the group Collapsed and expand it again.
			CancelInvoke("OnFriendPicClick");
			
			float offsetX = GetFriendPicOffsetX(index, FriendPicsState.Collapsed);
			float offsetY = GetFriendPicOffsetY(index, FriendPicsState.Collapsed);
			newPosition.x += offsetX;
			newPosition.y += offsetY;
		}

		Hashtable tweenArgs = new Hashtable();
		tweenArgs.Add("x", newPosition.x);
		tweenArgs.Add("y", newPosition.y);
		tweenArgs.Add("time", FriendPicTweenTime);
		
		// Only index 0 carries the completion callback, so the state changes once per group; the
		// other pictures use the same time and finish together.
		if (index == 0)
		{
			tweenArgs.Add("oncomplete", expanding ? "OnFriendPicExpandTweenComplete" : "OnFriendPicCollapseTweenComplete");
			tweenArgs.Add("oncompletetarget", this.gameObject);
		}
		
		iTween.MoveTo(friendPic, tweenArgs);
	}

	private void OnFriendPicExpandTweenComplete()
	{
		_friendPicsState = FriendPicsState.Expanded;
		// After expanding, the same click handler is scheduled to collapse the group
		// automatically.
		Invoke("OnFriendPicClick", timeToCollapseFriendIndicators);
	}

	private void OnFriendPicCollapseTweenComplete()
	{
		_friendPicsState = FriendPicsState.Collapsed;
	}
}
