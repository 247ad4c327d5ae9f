using UnityEngine;
using TouchScript.Gestures;
public static class Dbg {
	public static string Rot(float d) { Managers.objectRegistry.activeShooter.Rotate(d, true); return Run(); }
	public static string G(string kind, float x, float y) {
		var t = Managers.objectRegistry.touchTarget;
		Vector2 sp = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
		System.Console.Error.WriteLine("DBG raising " + kind + " at " + sp);
		if (kind == "press") t.GetComponent<PressGesture>().RaiseForHost(Gesture.GestureState.Ended, sp);
		if (kind == "began") t.GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>().RaiseForHost(Gesture.GestureState.Began, sp);
		if (kind == "pan") t.GetComponent<TouchScript.Gestures.TransformGestures.TransformGesture>().RaiseForHost(Gesture.GestureState.Changed, sp);
		System.Console.Error.WriteLine("DBG raised");
		return Run();
	}
	public static string Run() {
		var t = Managers.objectRegistry.touchTarget;
		var s = Managers.objectRegistry.activeShooter;
		string chain = ""; for (Transform x = t.transform; x != null; x = x.parent) chain += x.name + ":" + x.gameObject.activeSelf + " ";
		return chain + "tt=" + (t ? t.name : "null") + " active=" + (t ? t.gameObject.activeInHierarchy : false) + " press.enabled=" + t.GetComponent<PressGesture>().enabled
			+ " shooter=" + s.name + " rotZ=" + s.rotationPoint.transform.localRotation.eulerAngles + " anim.playing=" + s.cannonAnimator.Playing
			+ " canShoot=" + Managers.boardManager.canShoot + " tx=" + SharedManagers.transactionManager.IsTransactionInProgress() + " cam=" + Camera.main.WorldToScreenPoint(s.transform.position);
	}
}
