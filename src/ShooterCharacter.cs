/*
 * Drives the shooter's on-screen character: it flips the character to follow the aim, tints a
 * backing sprite, and keeps one looping chain of idle animations plus a separate looping "active
 * power" animation. Start subscribes to the master-power and board-state events and Update polls
 * fever mode; these handlers flip the _powerActive, _feverActive and _forceIdleUntilStateChange
 * flags, which decide whether PlayIdle or PlayActivePowerAnimation may run. Each loop reschedules
 * itself through a named coroutine, so stopping it by name ends that loop. Characters for each
 * master are cached by ID and swapped by SetupCharacter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShooterCharacter : MonoBehaviour {

    private enum CharacterDirection { Left, Right }

	public GameObject rotationPoint;
	public MeshFilter backingSpriteMeshFilter;
	public Color orbColor = new Color(0.25f, 0.625f, 1.0f);
	public GameObject characterRoot;

	public float headTurnAngleThreshold;

	public int idleMinimumRepeats;
	public int idleMaximumRepeats;

	public float activePowerAnimationLengthMin;
	public float activePowerAnimationLengthMax;

	private float _prevRotation;
	private bool _powerActive;
	private bool _feverActive;
	private CharacterAnimation _characterAnimation;
    private Coroutine _nextIdleCoroutine;
    private bool _forceIdleUntilStateChange;
    private BoardManager.State _currentBoardState;
    /// <summary>
    /// One instantiated character per master ID; an entry can hold a destroyed object, which
    /// GetOrCreateCachedCharacter treats as missing.
    /// </summary>
    private Dictionary<MasterPowersManager.MasterPowerID, CharacterAnimation> _cachedAnimations = new Dictionary<MasterPowersManager.MasterPowerID, CharacterAnimation>();
    private MasterPowersManager.MasterPowerID _currentMaster;
    private CharacterDirection _characterDirection;

	// Use this for initialization
	void Start () {
		SetColor(orbColor);
		UpdateDirection();

		Managers.masterPowersManager.OnMasterPowerActivate += OnMasterPowerActive;
		Managers.masterPowersManager.OnMasterPowerDeactivate += OnMasterPowerInactive;
        Managers.masterPowersManager.OnMasterChanged += OnMasterChanged;
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

    void OnBoardStateChanged(BoardManager.State currentState)
    {
        _forceIdleUntilStateChange = false;
        _currentBoardState = currentState;

        // With one ball or fewer left, or while pegs refill, the idle chain restarts at once so
        // PlayIdle can switch to the nervous animation.
        if (currentState == BoardManager.State.RefillPegs || (currentState == BoardManager.State.ReadyToShoot && Managers.boardManager.ballCount <= 1))
        {
            InterruptAndPlayIdle();
        }
	}

    void OnMasterChanged()
    {
        // _powerActive is cleared first because OnMasterPowerActive returns early when it is
        // already set, and the new master's power animation must start.
        if (Managers.masterPowersManager.currentMasterPower.IsActive())
        {
            _powerActive = false;
            OnMasterPowerActive();
        }
        else
        {
            OnMasterPowerInactive();
        }
    }

	private void SetColor(Color color) {
		// Writes to sharedMesh, so the vertex colors change on the mesh asset itself and on every
		// renderer using it, not on a per-object copy.
		Mesh mesh = backingSpriteMeshFilter.sharedMesh;
		Color[] colors = new Color[mesh.vertices.Length];
		for (int i = 0; i < colors.Length; ++i) {
			colors[i] = color;
		}
		mesh.colors = colors;
	}

	// Update is called once per frame
	void Update () {
		// Fever state is polled, and only a change from the last frame calls a handler, so each
		// transition happens once.
		if (!_feverActive && Managers.feverManager.IsFeverModeActive()) {
			OnFeverActive();
		} else if (_feverActive && !Managers.feverManager.IsFeverModeActive()) {
			OnFeverInactive();
		}
	}

    public void PlayAnimationState(CharacterAnimation.State animState, bool forceIdleUntilStateChange = false) {
        StopCoroutine("WaitAndPlayIdleCoroutine");
        StopCoroutine("WaitAndPlayPowerAnimation");
        float delay = _characterAnimation.Play(animState);
        // Once the requested animation's returned length has passed, the idle chain picks up
        // again.
        _nextIdleCoroutine = StartCoroutine("WaitAndPlayIdleCoroutine", delay);

        // While this is true, PlayIdle runs even while a power is active; the next board state
        // change clears it.
        _forceIdleUntilStateChange = forceIdleUntilStateChange;
	}

	public void OnFeverActive() {
		if (_feverActive) return;
		_feverActive = true;
		InterruptAndPlayIdle();
	}

	public void OnFeverInactive() {
		_feverActive = false;
		// Restarts the power loop; PlayActivePowerAnimation does nothing unless a power is active.
		PlayActivePowerAnimation();
	}

	public void OnMasterPowerActive() {
		if (_powerActive) return;
		_powerActive = true;
		PlayActivePowerAnimation();
	}

	public void OnMasterPowerInactive() {
		_powerActive = false;
		InterruptAndPlayIdle();
	}

	public void UpdateDirection () {
		// Check the direction of the aiming reticle, and flip sprite based on it.
		float rotation = rotationPoint.transform.rotation.eulerAngles.z;
		if (rotation > 180) {
			// Maps the 0..360 euler angle to -180..180 so that aiming left is negative, then
			// converts to radians; headTurnAngleThreshold is compared in radians.
			rotation -= 360;
		}
		rotation *= Mathf.Deg2Rad;
		// Flips only on the frame the aim crosses the threshold, and _characterDirection stops a
		// repeat flip. Facing right gives scale.x = -|x|, times -1 when the prefab's art already
		// faces right, so such art keeps a positive scale.
		if (_prevRotation < headTurnAngleThreshold && rotation >= headTurnAngleThreshold && _characterDirection != CharacterDirection.Right) {
            Transform trans = characterRoot.transform;
            Vector3 scale = trans.localScale;
            scale.x = -Mathf.Abs(scale.x) * (Managers.masterPowersManager.currentMasterPower.isCharacterAnimationFacingRight ? -1 : 1);
            trans.localScale = scale;
            _characterDirection = CharacterDirection.Right;
		} else if (_prevRotation > -headTurnAngleThreshold && rotation <= -headTurnAngleThreshold && _characterDirection != CharacterDirection.Left) {
            Transform trans = characterRoot.transform;
            Vector3 scale = trans.localScale;
            scale.x = Mathf.Abs(scale.x) * (Managers.masterPowersManager.currentMasterPower.isCharacterAnimationFacingRight ? -1 : 1);
            trans.localScale = scale;
            _characterDirection = CharacterDirection.Left;
		}
		_prevRotation = rotation;
	}

    void InterruptAndPlayIdle()
    {
        if (_nextIdleCoroutine != null)
        {
            // Stops every coroutine started under this name, which ends the pending idle loop.
            StopCoroutine("WaitAndPlayIdleCoroutine");
            _nextIdleCoroutine = null;
        }
        PlayIdle();
    }

    void PlayIdle() {

		// A running power animation has priority over idle unless fever is on or idle is being
		// forced.
		if ((_powerActive && !_feverActive && !_forceIdleUntilStateChange) || _characterAnimation == null) return;

        var idleState = CharacterAnimation.State.Unknown;

        bool playStandardIdle = false;

        int idleRepeatCount = 1;
        
        var ballCount = Managers.boardManager.ballCount;

        if (!_feverActive && (ballCount == 1 || _currentBoardState == BoardManager.State.RefillPegs))
        {
            idleState = CharacterAnimation.State.ShooterNervous;
            // skip idle animation on last shot
        }
        else
        {
            playStandardIdle = true;
        }

        if (playStandardIdle)
        {
            if (_characterAnimation.GetState() == CharacterAnimation.State.ShooterIdle)
            {
                idleState = CharacterAnimation.State.ShooterIdleVariation;
            }
            else
            {
                idleState = CharacterAnimation.State.ShooterIdle;
                // The integer Random.Range excludes its maximum, so the idle repeats between
                // idleMinimumRepeats and idleMaximumRepeats - 1 times. The variation branch above
                // leaves the count at 1, so the loop goes idle (repeated), variation, idle, and so
                // on.
                idleRepeatCount = UnityEngine.Random.Range(idleMinimumRepeats, idleMaximumRepeats);
            }
		}

        var animationLength = _characterAnimation.Play(idleState);
        var totalPlayTime = idleRepeatCount * animationLength;
        // Each call schedules the next one, which keeps the idle loop running until it is stopped
        // or PlayIdle returns early.
        _nextIdleCoroutine = StartCoroutine("WaitAndPlayIdleCoroutine", totalPlayTime);
	}

    IEnumerator WaitAndPlayIdleCoroutine(float delay) {
		yield return new WaitForSeconds(delay);
        PlayIdle();
	}

	IEnumerator WaitAndPlayPowerAnimation(float delay) {
		yield return new WaitForSeconds(delay);
        PlayActivePowerAnimation();
	}

    void PlayActivePowerAnimation()
    {
		if (!_powerActive || _feverActive || _characterAnimation == null) return;
		_characterAnimation.Play(CharacterAnimation.State.ShooterActivePower);
		// The float Random.Range includes both ends, so the power animation restarts after a
		// random delay between the two limits.
		float delay = Random.Range(activePowerAnimationLengthMin, activePowerAnimationLengthMax);
		StopCoroutine("WaitAndPlayPowerAnimation");
		StartCoroutine("WaitAndPlayPowerAnimation", delay);
	}

    public void SetupCharacter(MasterPower newMaster, bool destroyPrevious = false)
    {
        // Same master: the current character stays active and nothing changes.
        if (newMaster.masterPowerID == _currentMaster)
        { //Don't need to switch this character anywhere
            return;
        }

        if (_characterAnimation != null)
        {
            if (destroyPrevious)
            {
                Destroy(_characterAnimation.gameObject);
                // The cache entry is dropped with the object so that a later switch back builds a
                // fresh character.
                _cachedAnimations.Remove(_currentMaster);
            }
            else
            {
                _characterAnimation.gameObject.SetActive(false);
            }
        }

        _currentMaster = newMaster.masterPowerID;
        _characterAnimation = GetOrCreateCachedCharacter(newMaster);
        _characterAnimation.gameObject.SetActive(true);
	}

    public CharacterAnimation GetOrCreateCachedCharacter(MasterPower master)
    {
        MasterPowersManager.MasterPowerID masterID = master.masterPowerID;
        if (_cachedAnimations.ContainsKey(masterID) && _cachedAnimations[masterID] != null)
        {
            return _cachedAnimations[masterID];
        }
        else
        {
            //Cached character was either empty or destroyed (kablooey)
            CharacterAnimation newAnim = CreateNewCharacter(master);
            // New characters start inactive; SetupCharacter activates the chosen one.
            newAnim.gameObject.SetActive(false);
            _cachedAnimations[masterID] = newAnim;
            return newAnim;
        }
    }

    CharacterAnimation CreateNewCharacter(MasterPower master)
    {
        GameObject newCharGO = Instantiate(master.characterPrefab);
        Transform charTrans = newCharGO.transform;
        Vector3 pos = charTrans.localPosition;
        Vector3 scale = charTrans.localScale;

        // Setting parent this way keeps the world position, so the prefab's local position and
        // scale, read beforehand, are reapplied relative to characterRoot.
        charTrans.parent = characterRoot.transform;
        charTrans.localPosition = pos;
        charTrans.localScale = scale;
        CharacterAnimation anim = newCharGO.GetComponent<CharacterAnimation>();

        if (anim.isBossCharacter)
        {
            anim.SetRenderQueue(-1);
            Animation componentAnim = newCharGO.GetComponent<Animation>();
            // For boss characters, the Animation component is kept from playing its default clip
            // on its own.
            componentAnim.playAutomatically = false;
        }
        return anim;
    }

    public CharacterAnimation GetCharacterAnimation()
    {
        return _characterAnimation;
    }
}
