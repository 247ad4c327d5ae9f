/*
 * Start, every list getter, NotifyPegAdded and PegTouched first call Initialize; its first run
 * starts and collects the pegs under the level objects, colours them unless refill is on, and
 * records the initial red count, and later runs do nothing. _allPegsAndBricks is the master list,
 * and SyncPegLists rebuilds the red, green and armoured lists from it after each change this class
 * makes to colour, armour or membership. The per-shot counters reset whenever the board turns
 * ReadyToShoot. CrumbleBoard removes touched pegs over time, while FakeCrumbleBoard resets them in
 * place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the level's pegs and bricks: colours them at the start of the level, counts the ones
/// touched during a shot and removes the touched ones when the board crumbles.
/// </summary>
public class PegManager : PeggleSerializableManager {
	public event Action<Peg, PhysShape> OnPegTouched;
	public event Action<Peg> OnPegRemoved;
	public event Action OnCrumbleComplete;

	/// <summary>
	/// Targets, not exact counts: forced pegs count against them, and if too few pegs qualify,
	/// fewer are coloured.
	/// </summary>
	public int redPegsCount = 25;
	public int greenPegsCount = 2;
	public int purplePegsCount = 1;
	public bool showSpiderWebBehindPegs = true;
	/// <summary>
	/// At zero or below, every touched peg is removed in the same frame.
	/// </summary>
	public float crumbleInterval = 0.05f;
	public float secretPegTextTime = 2f;

	/// <summary>
	/// Pegs leave this list only through RemovePeg; FakeCrumbleBoard keeps them in it.
	/// </summary>
	private List<Peg> _allPegsAndBricks = new List<Peg>();
	private List<Peg> _redPegsAndBricks = new List<Peg>();
	private List<Peg> _greenPegsAndBricks = new List<Peg>();
	private List<Peg> _armoredPegsAndBricks = new List<Peg>();
	private bool _initialized;
	private bool _isPulseFxEnabled = true;
	/// <summary>
	/// Fixed once Initialize has run, so red pegs coloured later by boosts do not change it.
	/// </summary>
	private int _actualInitialRedPegsCount;
	/// <summary>
	/// Counts over the whole level; only the per-shot counters below are reset on ReadyToShoot.
	/// </summary>
	private int _redPegsTouched;
	private int _pegsTouchedThisShot;
	private int _redPegsTouchedThisShot;
	private int _purplePegsTouchedThisShot;
	private bool _armoredPegTouched;

	public override SerializableManagerType serializableType {
		get { return SerializableManagerType.PegManager; }
	}

	/// <summary>
	/// Calling Initialize here fills the lists even when they are read before this object's Start
	/// has run.
	/// </summary>
	public List<Peg> allPegsAndBricks {
		get { Initialize(); return _allPegsAndBricks; }
	}
	public List<Peg> redPegsAndBricks {
		get { Initialize(); return _redPegsAndBricks; }
	}
	public List<Peg> greenPegsAndBricks {
		get { Initialize(); return _greenPegsAndBricks; }
	}
	public List<Peg> armoredPegsAndBricks {
		get { Initialize(); return _armoredPegsAndBricks; }
	}
	public int actualInitialRedPegsCount {
		get { Initialize(); return _actualInitialRedPegsCount; }
	}
	public int redPegsTouched {
		get { return _redPegsTouched; }
	}
	public int pegsTouchedThisShot {
		get { return _pegsTouchedThisShot; }
	}
	public int redPegsTouchedThisShot {
		get { return _redPegsTouchedThisShot; }
	}
	public int purplePegsTouchedThisShot {
		get { return _purplePegsTouchedThisShot; }
	}
	public bool armoredPegTouched {
		get { return _armoredPegTouched; }
	}
	public bool isPulseFxEnabled {
		get { return _isPulseFxEnabled; }
		set { _isPulseFxEnabled = value; }
	}

	private void Start() {
		Initialize();
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	private void OnDestroy() {
		if (Managers.InstanceInitialized() && Managers.boardManager != null) {
			Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		}
	}

	/// <summary>
	/// Collects the level's pegs once they exist and gives them their colours. Refill levels are
	/// coloured by their peg grid instead.
	/// </summary>
	private void Initialize() {
		if (_initialized) {
			return;
		}
		// Set before the work, so any call back into Initialize during setup returns at once
		// instead of collecting the pegs a second time.
		_initialized = true;

		Peg[] pegs = Managers.objectRegistry.levelObjects.GetComponentsInChildren<Peg>();
		for (int i = 0; i < pegs.Length; i++) {
			// A peg resets its colour when it starts, so it has to start before it is coloured.
			pegs[i].Start();
			_allPegsAndBricks.Add(pegs[i]);
		}

		// With refill on, nothing is coloured here, but the sync below still counts whatever
		// colours the pegs already carry.
		if (!Managers.curatedRandomnessManager.refillPegs) {
			ColorInitialPegs(Peg.Type.Red, redPegsCount);
			ColorInitialPegs(Peg.Type.Green, greenPegsCount);
			ColorInitialPegs(Peg.Type.Purple, purplePegsCount);
		}
		SyncPegLists();
		// For example, 25 red wanted but only 20 qualifying pegs gives 20.
		_actualInitialRedPegsCount = _redPegsAndBricks.Count;
	}

	private void ColorInitialPegs(Peg.Type type, int count) {
		List<Peg> candidates = new List<Peg>();
		for (int i = 0; i < _allPegsAndBricks.Count; i++) {
			Peg peg = _allPegsAndBricks[i];
			if (!IsColorable(peg, type)) {
				continue;
			}
			// Forced pegs are coloured even past the target; with redPegsCount 25 and 3 forced, 22
			// are left to pick at random, and a negative remainder picks none.
			if (GetAllowedState(peg, type) == Peg.AllowedState.Forced) {
				peg.type = type;
				count--;
			} else {
				candidates.Add(peg);
			}
		}
		// ColorRandomPegs checks IsColorable again, so the candidates must still be plain,
		// untouched pegs.
		ColorRandomPegs(candidates, type, count);
	}

	private static bool IsColorable(Peg peg, Peg.Type type) {
		// Only plain, destructible pegs that are neither removed nor touched, and that do not
		// disallow this colour, can take it.
		return peg.type == Peg.Type.Default && !peg.isIndestructible && !peg.IsRemoved && !peg.IsTouched()
			&& GetAllowedState(peg, type) != Peg.AllowedState.Disallowed;
	}

	private static Peg.AllowedState GetAllowedState(Peg peg, Peg.Type type) {
		switch (type) {
			case Peg.Type.Red: return peg.orangeStatus;
			case Peg.Type.Green: return peg.greenStatus;
			case Peg.Type.Purple: return peg.purpleStatus;
		}
		// Types other than red, green and purple are never forced or disallowed.
		return Peg.AllowedState.Allowed;
	}

	/// <summary>
	/// Gives the colour to up to count plain pegs picked at random from the list.
	/// </summary>
	public void ColorRandomPegs(List<Peg> pegs, Peg.Type type, int count) {
		List<Peg> candidates = new List<Peg>();
		for (int i = 0; i < pegs.Count; i++) {
			if (IsColorable(pegs[i], type)) {
				candidates.Add(pegs[i]);
			}
		}

		// Stops at count or when candidates run out, so count 5 with 3 candidates colours 3;
		// removing each pick keeps a peg from being coloured twice.
		for (int i = 0; i < count && candidates.Count > 0; i++) {
			int index = UnityEngine.Random.Range(0, candidates.Count);
			candidates[index].type = type;
			candidates.RemoveAt(index);
		}
		SyncPegLists();
	}

	/// <summary>
	/// Rebuilds the colour and armour lists from the pegs still on the board, so that colours set
	/// by boosts and powers are counted too.
	/// </summary>
	private void SyncPegLists() {
		_redPegsAndBricks.Clear();
		_greenPegsAndBricks.Clear();
		_armoredPegsAndBricks.Clear();
		for (int i = 0; i < _allPegsAndBricks.Count; i++) {
			Peg peg = _allPegsAndBricks[i];
			// A peg sits in at most one colour list, but armour is checked separately, so an
			// armoured red peg is in two lists; purple pegs have no list.
			if (peg.type == Peg.Type.Red) {
				_redPegsAndBricks.Add(peg);
			} else if (peg.type == Peg.Type.Green) {
				_greenPegsAndBricks.Add(peg);
			}
			if (peg.IsArmored) {
				_armoredPegsAndBricks.Add(peg);
			}
		}
	}

	public void NotifyPegAdded(Peg peg) {
		Initialize();
		// The check keeps a peg added twice from being counted twice.
		if (!_allPegsAndBricks.Contains(peg)) {
			_allPegsAndBricks.Add(peg);
		}
		SyncPegLists();
	}

	public void PegTouched(Peg peg, PhysShape toucher) {
		Initialize();
		// Each call adds one, and the type is read at call time, so recolouring a peg afterwards
		// does not change the counts already made.
		_pegsTouchedThisShot++;
		if (peg.type == Peg.Type.Red) {
			_redPegsTouched++;
			_redPegsTouchedThisShot++;
		} else if (peg.type == Peg.Type.Purple) {
			_purplePegsTouchedThisShot++;
		}
		// Synced before the event, so handlers see lists that match the touch.
		SyncPegLists();

		if (OnPegTouched != null) {
			OnPegTouched(peg, toucher);
		}
	}

	public void ArmoredPegTouched() {
		_armoredPegTouched = true;
	}

	public int GetNumberOfRedPegsLeft() {
		int count = 0;
		List<Peg> redPegs = redPegsAndBricks;
		for (int i = 0; i < redPegs.Count; i++) {
			// Touched red pegs stay in the list until they are removed, so this counts only the
			// untouched ones.
			if (!redPegs[i].IsTouched()) {
				count++;
			}
		}
		return count;
	}

	public void RemovePeg(Peg peg) {
		// A null or already removed peg is ignored, with no event raised.
		if (peg == null || peg.IsRemoved) {
			return;
		}
		peg.OnPegRemoved();
		peg.gameObject.SetActive(false);
		// Leaving the master list takes the peg out of every later search, sync and count.
		_allPegsAndBricks.Remove(peg);
		SyncPegLists();

		if (OnPegRemoved != null) {
			OnPegRemoved(peg);
		}
	}

	/// <summary>
	/// Removes every touched peg, one after another, then raises OnCrumbleComplete.
	/// </summary>
	public void CrumbleBoard() {
		// The touched pegs are gathered now, so a peg touched while the crumble runs is not
		// removed by it.
		StartCoroutine(CrumbleBoardCoroutine(GetTouchedPegs()));
	}

	private IEnumerator CrumbleBoardCoroutine(List<Peg> touchedPegs) {
		for (int i = 0; i < touchedPegs.Count; i++) {
			RemovePeg(touchedPegs[i]);
			// Waits come only between removals: 4 pegs at 0.05 s means 3 waits, about 0.15 s in
			// all; with no pegs, OnCrumbleComplete is raised at once.
			if (crumbleInterval > 0f && i < touchedPegs.Count - 1) {
				yield return new WaitForSeconds(crumbleInterval);
			}
		}

		if (OnCrumbleComplete != null) {
			OnCrumbleComplete();
		}
	}

	/// <summary>
	/// Crumbles the touched pegs and puts them straight back as fresh plain pegs.
	/// </summary>
	public void FakeCrumbleBoard() {
		List<Peg> touchedPegs = GetTouchedPegs();
		for (int i = 0; i < touchedPegs.Count; i++) {
			// Unlike CrumbleBoard, the pegs stay in the master list, OnPegRemoved is not raised
			// and completion comes in the same call.
			touchedPegs[i].OnPegRemoved();
			touchedPegs[i].OnPegReAdded();
		}
		SyncPegLists();

		if (OnCrumbleComplete != null) {
			OnCrumbleComplete();
		}
	}

	private List<Peg> GetTouchedPegs() {
		List<Peg> touchedPegs = new List<Peg>();
		List<Peg> pegs = allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			Peg peg = pegs[i];
			// Indestructible pegs are never crumbled; ResetIndestructibleTouchedState clears their
			// touched state instead.
			if (peg.IsTouched() && !peg.IsRemoved && !peg.isIndestructible) {
				touchedPegs.Add(peg);
			}
		}
		return touchedPegs;
	}

	public void ResetIndestructibleTouchedState() {
		List<Peg> pegs = allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			if (pegs[i].isIndestructible && pegs[i].IsTouched()) {
				pegs[i].ResetTouchedState();
			}
		}
	}

	/// <summary>
	/// The pegs in the radius that can still be hit.
	/// </summary>
	public List<Peg> FindPegsInRadius(Vector3 center, float radius) {
		List<Peg> result = FindAllPegsInRadius(center, radius);
		// The filter runs on a freshly built list, so the master list is untouched.
		result.RemoveAll(peg => peg.IsTouched() || !peg.areCollisionsEnabled);
		return result;
	}

	/// <summary>
	/// Every destructible peg left in the radius, touched or not.
	/// </summary>
	public List<Peg> FindAllPegsInRadius(Vector3 center, float radius) {
		return FindInRadius(center, radius, false);
	}

	public List<Peg> FindIndestructibleBricksInRadius(Vector3 center, float radius) {
		List<Peg> result = FindInRadius(center, radius, true);
		result.RemoveAll(peg => !peg.isBrick);
		return result;
	}

	private List<Peg> FindInRadius(Vector3 center, float radius, bool indestructible) {
		List<Peg> result = new List<Peg>();
		List<Peg> pegs = allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			Peg peg = pegs[i];
			if (peg.IsRemoved || peg.isIndestructible != indestructible) {
				continue;
			}
			Vector2 size = peg.size;
			// Only the x scale is used: size (1, 0.8) at scale 2 gives a peg radius of 1, and a
			// search radius of 3 with a reduction of 0.2 gives a reach of 3.8.
			float pegRadius = 0.5f * Mathf.Max(size.x, size.y) * Mathf.Abs(peg.transform.lossyScale.x);
			float reach = radius + pegRadius - peg.radiusReductionForAreaEffects;
			// Distance is measured in 2D and compared squared, so reach 3.8 admits pegs whose
			// centres are within 14.44 squared units.
			if (VectorUtils.Get2DDistanceSquared(peg.transform.position, center) <= reach * reach) {
				result.Add(peg);
			}
		}
		return result;
	}

	public List<Peg> FindAllBluePegs() {
		List<Peg> result = new List<Peg>();
		List<Peg> pegs = allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			Peg peg = pegs[i];
			if (peg.type == Peg.Type.Default && !peg.isIndestructible && !peg.IsTouched()) {
				result.Add(peg);
			}
		}
		return result;
	}

	public void RemoveGoop() {
		List<Peg> pegs = allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			Peg peg = pegs[i];
			Peg.ArmorType armor = peg.GetArmorType();
			Peg.ArmorType withoutGoop = armor;
			// Each gooped armour maps to the same armour without goop; any other armour keeps its
			// value.
			switch (armor) {
				case Peg.ArmorType.Goop: withoutGoop = Peg.ArmorType.None; break;
				case Peg.ArmorType.GoopedHalfArmor: withoutGoop = Peg.ArmorType.HalfArmor; break;
				case Peg.ArmorType.GoopedFullArmor: withoutGoop = Peg.ArmorType.FullArmor; break;
				case Peg.ArmorType.WebbedGoop: withoutGoop = Peg.ArmorType.Webbed; break;
				case Peg.ArmorType.WebbedGoopedHalfArmor: withoutGoop = Peg.ArmorType.WebbedHalfArmor; break;
				case Peg.ArmorType.WebbedGoopedFullArmor: withoutGoop = Peg.ArmorType.WebbedFullArmor; break;
			}
			// Only pegs that lost goop are changed, so ungooped pegs keep their current armour
			// untouched.
			if (withoutGoop != armor) {
				peg.SetArmored(withoutGoop, false);
			}
		}
		SyncPegLists();
	}

	public void ShowSecretPegAnimation(Vector3 position) {
		GameTextController gameText = Managers.gameTextManager.ActivateGameText(
			SharedManagers.localizationManager.GetLocalizedString("SecretPegFoundID"),
			position, secretPegTextTime, ObjectPoolManager.PoolType.GameText_SecretPeg);
		// The text rises one unit over one second from where it appears.
		gameText.SetPositionTween(position, position + Vector3.up, 1f);
	}

	/// <summary>
	/// Slide groups are the bricks laid along one peg path.
	/// </summary>
	public bool HasSlideGroups() {
		return GetSlideGroups().Count > 0;
	}

	/// <summary>
	/// How many slides of at least pegCount bricks the bricks left in the slide groups still allow.
	/// </summary>
	public int GetNumSlidesPossible(int pegCount) {
		int slides = 0;
		foreach (int bricksLeft in GetSlideGroups().Values) {
			// Integer division drops leftovers: groups of 7 and 4 bricks with pegCount 3 give 2 +
			// 1 = 3; Math.Max keeps a pegCount of zero or less from dividing by zero.
			slides += bricksLeft / Math.Max(1, pegCount);
		}
		return slides;
	}

	private Dictionary<PegPath, int> GetSlideGroups() {
		Dictionary<PegPath, int> groups = new Dictionary<PegPath, int>();
		List<Peg> pegs = allPegsAndBricks;
		for (int i = 0; i < pegs.Count; i++) {
			Peg peg = pegs[i];
			if (peg.isBrick && peg.path != null && !peg.isIndestructible && !peg.IsTouched()) {
				int count;
				// TryGetValue leaves count at 0 for a path not yet seen, so its first brick stores
				// 1.
				groups.TryGetValue(peg.path, out count);
				groups[peg.path] = count + 1;
			}
		}
		return groups;
	}

	private void OnBoardStateChanged(BoardManager.State state) {
		// A new shot starts counting from zero; the last shot's counts stay readable until then.
		if (state == BoardManager.State.ReadyToShoot) {
			_pegsTouchedThisShot = 0;
			_redPegsTouchedThisShot = 0;
			_purplePegsTouchedThisShot = 0;
			_armoredPegTouched = false;
			// Synced at every ready state so the lists include colour or armour changes made
			// during the previous shot.
			SyncPegLists();
		}
	}
}
