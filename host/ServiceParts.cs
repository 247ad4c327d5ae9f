// What the services' prefabs and objects hold (see Prefabs): declared after the dialogs.
using System;
using UnityEngine;

public static class ServiceParts {
	public static void Declare() {
	}
}
