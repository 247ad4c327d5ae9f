// A finger on a level's touch screen: aiming by a press and a pan on the touch target (TouchTargetController turns the
// pan into Shooter.Rotate), a tap (fires, or goes to the master power's in-shot touch target during a shot), dragging
// the draggable bucket, and running frames until the shot is over. A tutorial's lightbox over the board catches them.
using System;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public static class LevelInput {
	const float Reach = 4f;

	static Vector2 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

	// The cannon's angle in degrees from straight down, positive to the right.
	public static float Angle {
		get { float z = Managers.objectRegistry.activeShooter.rotationPoint.transform.localRotation.eulerAngles.z % 360f; return z > 180f ? z - 360f : z; }
	}

	// Turns the cannon to the angle as a finger does: a press on the touch target, then a pan around the shooter, one
	// move a frame, each as far as the turn the last move gave per degree of finger asks for (the game slows slow pans).
	public static void Aim(float degrees) {
		Shooter shooter = Managers.objectRegistry.activeShooter;
		TouchTargetController target = Managers.objectRegistry.touchTarget;
		if (!Tutorials.Reaches(target.gameObject)) return;
		Vector3 pivot = shooter.transform.position;
		Vector3 At(float a) => pivot + Reach * new Vector3(Mathf.Sin(a * Mathf.Deg2Rad), -Mathf.Cos(a * Mathf.Deg2Rad), 0f);
		float finger = Angle, ratio = 1f;
		Vector2 last = Screen(At(finger));
		target.GetComponent<PressGesture>().RaiseForHost(Gesture.GestureState.Ended, last);
		TransformGesture pan = target.GetComponent<TransformGesture>();
		pan.RaiseForHost(Gesture.GestureState.Began, last);
		for (int i = 0; i < 300 && Mathf.Abs(degrees - Angle) > 0.05f; i++) {
			float before = Angle, move = Mathf.Clamp((degrees - before) / ratio, -30f, 30f);
			finger += move;
			Vector2 next = Screen(At(finger));
			pan.RaiseForHost(Gesture.GestureState.Changed, next, last);
			last = next;
			EngineDriver.Step();
			float turned = Angle - before;
			if (Mathf.Abs(turned) > 1e-4f && Mathf.Abs(move) > 1e-4f) ratio = Mathf.Clamp(turned / move, 0.01f, 10f);
			else if (Mathf.Abs(turned) <= 1e-4f) break;
		}
		pan.RaiseForHost(Gesture.GestureState.Ended, last);
		target.GetComponent<ReleaseGesture>().RaiseForHost(Gesture.GestureState.Ended, last);
		EngineDriver.Step();
	}

	// Aims the cannon straight at a world point.
	public static void AimAt(float x, float y) {
		Vector3 pivot = Managers.objectRegistry.activeShooter.rotationPoint.transform.position;
		Aim((float)Math.Atan2(x - pivot.x, pivot.y - y) * Mathf.Rad2Deg);
	}

	// A tap at a world point (the screen's middle without one): on the in-shot touch target while a shot is in progress,
	// else on the level's touch target, where it fires (the draggable bucket's target is live while aiming too).
	public static void Tap(Vector3? world = null) {
		Vector2 at = world.HasValue ? Screen(world.Value) : new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
		Component target = (Managers.boardManager.state == BoardManager.State.ShotInProgress ? InShotTarget() : null) ?? (Component)Managers.objectRegistry.touchTarget;
		if (Tutorials.Reaches(target.gameObject)) target.GetComponent<TapGesture>().RaiseForHost(Gesture.GestureState.Ended, at);
		EngineDriver.Step();
	}

	// Drags along the in-shot touch target (the draggable bucket) by the given world x distance, then lets go.
	public static void Drag(float dx) {
		MasterPowerInShotTouchTargetController target = InShotTarget() ?? throw new InvalidOperationException("nothing to drag now");
		Vector3 from = Managers.objectRegistry.bucket.transform.position;
		TransformGesture pan = target.GetComponent<TransformGesture>();
		pan.RaiseForHost(Gesture.GestureState.Began, Screen(from));
		pan.RaiseForHost(Gesture.GestureState.Changed, Screen(from + new Vector3(dx, 0f, 0f)), Screen(from));
		EngineDriver.Step();
		target.GetComponent<ReleaseGesture>().RaiseForHost(Gesture.GestureState.Ended, Screen(from + new Vector3(dx, 0f, 0f)));
		EngineDriver.Step();
	}

	// Holds a button down for that many frames (the fast-forward button), then lets go.
	public static void Hold(GameObject button, int frames) {
		button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		EngineDriver.RunFrames(frames);
		button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		EngineDriver.Step();
	}

	static MasterPowerInShotTouchTargetController InShotTarget() {
		foreach (GameObject go in EngineDriver.AllObjects())
			if (go.activeInHierarchy && go.GetComponent<MasterPowerInShotTouchTargetController>() is MasterPowerInShotTouchTargetController c && c.enabled) return c;
		return null;
	}

	// Runs frames until the shot is over: the cannon is ready for the player again (the boss's turns run on), the level is
	// finished, or a dialog (a tutorial's too) opens (at once when the board waits for the player in a dialog).
	public static int Wait(int maxFrames = 6000) {
		BoardManager board = Managers.boardManager;
		int dialogs = Dialogs();
		int frames = 0;
		if (dialogs > 0 && board.state != BoardManager.State.ShotInProgress) return 0;
		for (; frames < 120 && board.canShoot; frames++) EngineDriver.Step();
		for (; frames < maxFrames; frames++) {
			if (!Managers.InstanceInitialized() || board == null || board.state == BoardManager.State.LevelFinished || Dialogs() > dialogs) break;
			if (board.canShoot && !Managers.bossBattleManager.isBossControllingShooter) break;
			EngineDriver.Step();
		}
		return frames;
	}

	static int Dialogs() {
		int n = 0;
		foreach (GameObject go in EngineDriver.AllObjects())
			if (go.activeInHierarchy)
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					if ((mb.GetType().Name.EndsWith("Dialog") || mb is TutorialText) && mb.enabled) n++;
		return n;
	}
}
