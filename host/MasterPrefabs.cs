// What the masters' prefabs and objects in a level hold (see Prefabs): declared after the level's own.
using System;
using UnityEngine;

public static class MasterPrefabs {
	public static void Declare() {
	}
}
