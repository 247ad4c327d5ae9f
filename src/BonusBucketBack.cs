/*
 * Wraps one bucket backdrop whose first child is a blast effect. Activate shows the blast, raises
 * the backdrop with an elastic tween whose settings come from the shared BonusBuckets, plays a
 * sound and notifies the style-shots manager.
 */
using UnityEngine;
using System.Collections;

public class BonusBucketBack {
  private GameObject _backObject;
  private GameObject _blastObject;
  private bool _activated = false;

  public BonusBucketBack(GameObject backObject) {
    _backObject = backObject;
    _blastObject = _backObject.transform.GetChild(0).gameObject;
    _blastObject.SetActive(false);
  }

  public void Activate() {
    // Only the first call does anything, so repeat hits on this back never replay the popup, sound
    // or style-shot notice.
    if (_activated) {
      return;
    }

    _activated = true;
    _blastObject.SetActive(true);

    BonusBuckets bonusBuckets = Managers.objectRegistry.bonusBuckets;

    Hashtable hashTable = new Hashtable();
    hashTable.Add("y", bonusBuckets.blastPopupAmount);
    hashTable.Add("time", bonusBuckets.blastPopupTime);
    hashTable.Add("easetype", iTween.EaseType.easeOutElastic);
    iTween.MoveBy(_backObject, hashTable);

    Managers.soundManager.PlayBLASTLetterPopup(_backObject.gameObject);

    Managers.styleShotsManager.NotifyBonusBucketBlastHit();
  }
}
