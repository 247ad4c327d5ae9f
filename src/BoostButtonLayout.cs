using System;
using UnityEngine;

public class BoostButtonLayout : MonoBehaviour {
  private void Start() {

  }

  private void Awake() {
    var orderedBoosts = Managers.objectRegistry.boostButtons;
    Array.Sort<GameObject>(orderedBoosts, delegate(GameObject left, GameObject right) {
        if (left.transform.position.x < right.transform.position.x) {
          return -1;
        }

        if (left.transform.position.x == right.transform.position.x) {
          return 0;
        }

        return 1;
      });

    int orderedBoostLength = orderedBoosts.Length;

    // This is the easiest way to store backup copies of all of the info we need
    BoostButton[] boosts = new BoostButton[orderedBoostLength];
    Vector3[] positions = new Vector3[orderedBoostLength];
    bool[] unlocks = new bool[orderedBoostLength];

    for (int i = 0; i < orderedBoostLength; i++) {
      boosts[i] = orderedBoosts[i].GetComponent<BoostButton>();
      positions[i] = orderedBoosts[i].transform.position;
      unlocks[i] = boosts[i].unlocked();
    }

    // Assign all the unlocked boosts first
    int currentIndex = 0;
    for (int i = 0; i < orderedBoostLength; i++) {
      if (unlocks[i] && currentIndex < orderedBoostLength) {
        // assign position and increment index simultaneously
        orderedBoosts[i].transform.position = positions[currentIndex++];
      }
    }

    // Assign all the locked boosts afterwards
    for (int i = 0; i < orderedBoostLength; i++) {
      if (!unlocks[i] && currentIndex < orderedBoostLength) {
        // assign position and increment index simultaneously
        orderedBoosts[i].transform.position = positions[currentIndex++];
      }
    }
  }

  private void Update() {
  }
}
