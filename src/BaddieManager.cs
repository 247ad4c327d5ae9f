using System.Collections.Generic;
using UnityEngine;

public class BaddieManager : MonoBehaviour, ABTestable
{
  private const string ABTestVariableBaddieCountMultiplier = "baddie_count_multiplier";
  private const int MinBaddieCount = 0;

  public GameObject baddiePrefab;
  public int baddieCount;

  int _baddiesDestroyed = 0;
  List<Peg> _targetPegs = new List<Peg>();
  public List<Peg> targetPegs
  {
    get { return _targetPegs; }
  }

  void Awake()
  {
    if(GameDataTunables.IsGameDataTunablesEnabled()) {
      int? bItemId;
      GameDataTunables.GetBaddieCount(Managers.boardManager.levelDescriptiveName, out bItemId);
      baddieCount = bItemId.HasValue && bItemId.HasValue ? bItemId.Value : baddieCount;
    }

    SharedManagers.abTestManager.RegisterTestable(this);

    Managers.boardManager.OnBoardStart += OnBoardStart;
    Managers.boardManager.OnStateChanged += OnBoardStateChanged;
    Managers.serializationManager.OnBeforeStateSnapshotRestore += OnBeforeStateSnapshotRestore;
  }

  void OnDestroy()
  {
    SharedManagers.abTestManager.UnregisterTestable(this);
  }

  void OnBeforeStateSnapshotRestore()
  {
    _targetPegs.Clear();
  }

  void OnBoardStart()
  {
    Transform levelObjectTransform = Managers.objectRegistry.levelObjects.transform;
    for(int ii = 0; ii < baddieCount; ++ii) {
      GameObject go = Instantiate(baddiePrefab);
      Transform transform = go.transform;
      // Keep the scale and local position around; Instantiate and setting parent screws those up.
      var localScale = transform.localScale;
      var localPosition = transform.localPosition;
      transform.parent = levelObjectTransform;
      transform.localScale = localScale;
      transform.localPosition = localPosition;
    }
  }

  void OnBoardStateChanged(BoardManager.State currentState)
  {
    if(currentState != BoardManager.State.ReadyToShoot) {
      // This is cleared on ReadyToShoot too, but there seems to be a bug with the level load for BA05
      // with the selection happening twice, so clear here too at all other states.
      _targetPegs.Clear();
    }
  }

  /* ABTestable Interface */

  public string GetABTestResourceID()
  {
    return null;
  }

  public void ApplyABTestVariables(Dictionary<string, string> variables)
  {
    string baddieCountValue;
    if(variables.TryGetValue(ABTestVariableBaddieCountMultiplier, out baddieCountValue)) {
      ABTestManager.TryConvertValueMultiplier(baddieCountValue, ref baddieCount, MinBaddieCount, 1);
    }
  }

  public int GetBaddiesDestroyed()
  {
    return _baddiesDestroyed;
  }

  public void IncrementBaddiesDestroyed()
  {
    _baddiesDestroyed++;
  }
}
