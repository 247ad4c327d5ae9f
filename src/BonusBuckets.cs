/*
 * Start records the bumper x positions in sorted order, wraps each back, then hides the object.
 * Activate shows the object, refreshes the point labels and slides it up from 2 units below. Only
 * when that tween completes do the bumpers get their neighbouring backs and physics shapes. Each
 * frame, Update takes the first ball below the cutoff height and finds the bucket between two
 * adjacent sorted bumpers. It scores that bucket by fever mode and style, raises
 * OnBallEntersBucket and hands the ball back to the board manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BonusBuckets : MonoBehaviour {
  public int UltraExtremeBonus = 50000;
  public int UltraExtremeBonusEggObjective = 50000;
  /// <summary>
  /// Indexed by bucket number, counting from 0 at the leftmost gap between sorted bumpers. In
  /// normal mode, a bucket number past the end of the array throws.
  /// </summary>
  public int[] BucketBonusPoints = new int[]{5000, 25000, 50000, 25000, 5000};
  public int[] BucketBonusPointsEggObjective = new int[]{5000, 25000, 50000, 25000, 5000};
  public float effectZOffset = -1f;

  public delegate void BallEvent(Ball ball, int points);
  public event BallEvent OnBallEntersBucket;

  public GameObject[] backs;
  public float blastPopupAmount;
  public float blastPopupTime;
  public BonusBucketBumper[] bumpers;
  public tk2dTextMesh[] bucketTextMeshes;
  public GameObject verticalCutoff;

  /// <summary>
  /// Starts at float.MinValue so no ball can pass the y test in Update until Activate copies in the
  /// cutoff height.
  /// </summary>
  private float _bucketYPosition = float.MinValue;
  private float _bucketsOriginalY;
  private List<float> _bumperXPositions = new List<float>();
  private List<BonusBucketBack> _bonusBucketBacks;

  private void Start() {
    for (int i = 0, length = bumpers.Length; i < length; i++) {
      Transform bumperTransform = bumpers[i].transform;
      _bumperXPositions.Add(bumperTransform.position.x);
    }

    // After sorting, entries j and j+1 are neighbouring bumpers from left to right. Both the
    // bucket search in Update and GetBackObjectForIndex depend on this.
    _bumperXPositions.Sort();

    int backLength = backs.Length;
    _bonusBucketBacks = new List<BonusBucketBack>(backLength);
    for (int i = 0; i < backLength; i++) {
      _bonusBucketBacks.Add(new BonusBucketBack(backs[i]));
    }

    gameObject.SetActive(false);
  }
  
  public void Activate() {
    gameObject.SetActive(true);

    // Saved before the tween moves the object, so OnActivateTweenComplete can snap back to the
    // exact resting height.
    _bucketsOriginalY = transform.position.y;
    UpdateBonusText();

    _bucketYPosition = verticalCutoff.transform.position.y;

    Hashtable hashTable = new Hashtable();
    // MoveFrom jumps the object 2 world units down and then animates it up to where it was over 1
    // second.
    hashTable.Add("y", transform.position.y - 2f);
    hashTable.Add("space", Space.World);
    hashTable.Add("time", 1f);
    hashTable.Add("oncomplete", "OnActivateTweenComplete");
    hashTable.Add("oncompletetarget", gameObject);
    iTween.MoveFrom(gameObject, hashTable);
  }

  public void UpdateBonusText() {
    for (int i = 0, length = bucketTextMeshes.Length; i < length; i++) {
      int points = GetFeverPointsAt(i);
      tk2dTextMesh mesh = bucketTextMeshes[i];
      mesh.text = ScoreUIController.FormatScoreString(points);
      mesh.Commit();
    }
  }

  private void OnActivateTweenComplete() {
    transform.position = new Vector3(transform.position.x, _bucketsOriginalY, transform.position.z);
    
    int backsCount = _bonusBucketBacks.Count;
    // Bumper i gets back i-1 on its left and back i on its right. With 6 bumpers and 5 backs,
    // bumper 0 has no left back and bumper 5 has no right back.
    for (int i = 0, length = bumpers.Length; i < length; i++) {
      BonusBucketBack leftBack = i > 0 ? _bonusBucketBacks[i - 1] : null;
      BonusBucketBack rightBack = i < backsCount ? _bonusBucketBacks[i] : null;
      bumpers[i].Init(leftBack, rightBack);
    }
  }

  private void Update() {
    List<Ball> ballList = Managers.boardManager.GetBallList();
    // Only one ball is handled per frame, because the loop breaks right after BallFinished.
    int initialCount = ballList.Count;

    for (int i = 0; i < initialCount; i++) {
      Ball ball = ballList[i];
      Vector3 ballPosition = ball.transform.position;
      if (ballPosition.y < _bucketYPosition) {

        int points = 0;
        int bucketNumber = -1;
        // Buckets are half-open ranges. With bumpers at 0, 2 and 4, a ball at x=2 falls in bucket
        // 1, while x=4 or x<0 leaves bucketNumber at -1.
        for (int j = 0; j < _bumperXPositions.Count - 1; j++) {
          if (ballPosition.x >= _bumperXPositions[j] && ballPosition.x < _bumperXPositions[j + 1]) {
            bucketNumber = j;
          }
        }


        // A ball outside every bucket scores 0, except in UltraExtreme, which pays the flat bonus
        // without indexing an array.
        if (bucketNumber != -1 || Managers.feverManager.feverMode == FeverManager.Mode.UltraExtreme) {
          points = GetFeverPointsAt(bucketNumber);
        }
        MetricsManager.telemetry_bbp = points;

        TriggerVisualsForBucket(bucketNumber, Managers.feverManager.feverMode == FeverManager.Mode.UltraExtreme);

        if (OnBallEntersBucket != null) {
          OnBallEntersBucket(ball.GetComponent<Ball>(), points);
        }

        // The ball is finished even when it scores 0 points.
        Managers.scoreManager.AddFeverPoints(points);
        Managers.boardManager.BallFinished(ball);
        break;
      }
    }
  }

  /// <summary>
  /// The fever mode is checked first and the style second. UltraExtreme ignores bucketIndex, so -1
  /// is fine there. Other modes need a valid array index.
  /// </summary>
  private int GetFeverPointsAt(int bucketIndex) {
    int points = 0;
    if (Managers.feverManager.feverMode == FeverManager.Mode.UltraExtreme) {
      if (Managers.feverManager.feverStyle == FeverManager.Style.EggOrThingObjective) {
        points = UltraExtremeBonusEggObjective;
      } else {
        points = UltraExtremeBonus;
      }
    } else {
      if (Managers.feverManager.feverStyle == FeverManager.Style.EggOrThingObjective) {
        points = BucketBonusPointsEggObjective[bucketIndex];
      } else {
        points = BucketBonusPoints[bucketIndex];
      }
    }

    return points;
  }
  
  private void TriggerVisualsForBucket(int bucketIndex, bool isUltraExtreme = false) {
    // Balls that missed every bucket get no fireworks.
    if (bucketIndex == -1) {
      return;
    }

    GameObject backObject = GetBackObjectForIndex(bucketIndex);

    Vector3 haloPosition = backObject.transform.position;

    // After 0.5 seconds, fireworks play at the back's x, the first bumper's y and the back's z
    // plus effectZOffset. The pooled instance's local rotation is then reset to the pool prefab's.
    this.InvokeAsync(0.5f, () => {
      Vector3 effectPosition = new Vector3(haloPosition.x, bumpers[0].transform.position.y, haloPosition.z + effectZOffset);
      GameObject fireworks = Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.FeverFireworksEffect, effectPosition);
      GameObject prefab = (Managers.objectPoolManager.pools[(int)ObjectPoolManager.PoolType.FeverFireworksEffect].prefab);
      fireworks.transform.localRotation = prefab.transform.localRotation;
    });
  }

  private GameObject GetBackObjectForIndex(int bucketIndex) {
    float bumper1Position = _bumperXPositions[bucketIndex];
    float bumper2Position = _bumperXPositions[bucketIndex + 1];
    // The back whose x is closest to the bucket's midpoint wins. Bucket edges at 2 and 4 give 3.
    // With a strict < test, a tie keeps the earlier back, and null is returned only when backs is
    // empty.
    float midpoint = (bumper1Position + bumper2Position) / 2;

    int closestIndex = -1;
    float closestValue = Single.MaxValue;
    for (int i = 0, length = backs.Length; i < length; i++) {
      GameObject currBack = backs[i];
      Transform currTransform = currBack.transform;
      float diff = Math.Abs(currTransform.position.x - midpoint);
      if (diff < closestValue) {
        closestIndex = i;
        closestValue = diff;
      }
    }

    if (closestIndex == -1) {
      return null;
    }
    
    return backs[closestIndex];
  }
}
