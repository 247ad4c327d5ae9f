// The device's input as commands: frames, touches on the level's touch target, presses of named objects, keys.
using System;
using System.Globalization;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public static class Commands {
	public static string Run(string line) {
		string[] p = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		switch (p[0]) {
			case "screen": return ScreenPrint.Text();
			case "frames": EngineDriver.RunFrames(p.Length > 1 ? int.Parse(p[1]) : 1); return ScreenPrint.Text();
			case "load": Application.LoadLevel(p[1]); EngineDriver.RunFrames(120); return ScreenPrint.Text();
			case "press": Press(string.Join(" ", p, 1, p.Length - 1)); EngineDriver.RunFrames(30); return ScreenPrint.Text();
			case "gui": EngineDriver.PressGUI(string.Join(" ", p, 1, p.Length - 1)); EngineDriver.RunFrames(30); return ScreenPrint.Text();
			case "back": EngineDriver.PressKey(KeyCode.Escape); EngineDriver.RunFrames(30); return ScreenPrint.Text();
			// The device sends the app to the background (focus goes, then the app pauses) and brings it back.
			case "pause": EngineDriver.SendToAll("OnApplicationFocus", false); EngineDriver.SendToAll("OnApplicationPause", true); EngineDriver.Step(); return "paused";
			case "resume": EngineDriver.SendToAll("OnApplicationPause", false); EngineDriver.SendToAll("OnApplicationFocus", true); EngineDriver.RunFrames(5); return ScreenPrint.Text();
			case "set": Set(p[1], p[2]); EngineDriver.RunFrames(5); return ScreenPrint.Text();
			case "bridge": var lines = new System.Text.StringBuilder(); BridgeExample.Run(p.Length > 1 ? line.TrimStart().Substring(p[0].Length + 1).Trim('"') : "hello", l => lines.AppendLine(l)); return lines.ToString().TrimEnd();
			case "aim": if (p.Length > 2) LevelInput.AimAt(F(p[1]), F(p[2])); else LevelInput.Aim(F(p[1])); return "angle: " + LevelInput.Angle.ToString("0.0", CultureInfo.InvariantCulture);
			case "tap": LevelInput.Tap(p.Length > 2 ? new Vector3(F(p[1]), F(p[2]), 0f) : (Vector3?)null); EngineDriver.RunFrames(5); return ScreenPrint.Text();
			case "hold": LevelInput.Hold(Find(p[1]) ?? throw new ArgumentException("nothing active is called " + p[1]), p.Length > 2 ? int.Parse(p[2]) : 60); return ScreenPrint.Text();
			case "drag": LevelInput.Drag(F(p[1])); return ScreenPrint.Text();
			case "wait": int waited = LevelInput.Wait(p.Length > 1 ? int.Parse(p[1]) : 6000); return "after " + waited + " frames\n" + ScreenPrint.Text();
			case "state": return Managers.InstanceInitialized() ? Managers.boardManager.state.ToString() : "no level";
			default: return "commands: screen | frames N | load SCENE | press NAME | gui TEXT | set NAME VALUE | aim DEG | aim X Y | tap [X Y] | drag DX | hold NAME [FRAMES] | wait [N] | back | pause | resume | state | bridge [TEXT] | quit";
		}
	}

	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// Sets a slider, toggle or text input as a finger or keyboard would.
	public static void Set(string name, string value) {
		GameObject go = Find(name) ?? throw new ArgumentException("nothing active is called " + name);
		if (go.GetComponent<UIProgressBar>() is UIProgressBar bar) bar.value = float.Parse(value, CultureInfo.InvariantCulture);
		else if (go.GetComponent<UIToggle>() is UIToggle toggle) toggle.value = bool.Parse(value);
		else if (go.GetComponent<UIInput>() is UIInput input) input.value = value;
		else throw new ArgumentException(name + " takes no value");
	}

	// Presses the active object with that name (or path) that a finger can touch: one with a collider or button (a checkbox
	// too), on the top dialog when one is open (the last opened, with what opened after it in front of it), and above a
	// tutorial's lightbox while one is up.
	public static GameObject Press(string name) {
		GameObject[] all = EngineDriver.AllObjects();
		int top = Array.FindLastIndex(all, g => g.activeInHierarchy && Array.Exists(g.GetComponents<MonoBehaviour>(), m => m.GetType().Name.EndsWith("Dialog")));
		GameObject go = Find(name, g => (g.GetComponent<Collider>() != null || g.GetComponent<UIButton>() != null || g.GetComponent<UIToggle>() != null
			|| g.GetComponent<tk2dUIItem>() != null) && Array.IndexOf(all, g) >= top && Tutorials.Reaches(g));
		if (go == null) throw new ArgumentException("nothing a finger can touch is called " + name + (top >= 0 ? " on " + all[top].name : ""));
		EngineDriver.Press(go);
		return go;
	}

	public static GameObject Find(string name, Predicate<GameObject> touchable = null) {
		GameObject found = GameObject.Find(name);
		if (found != null && (touchable == null || touchable(found))) return found;
		foreach (GameObject go in EngineDriver.AllObjects())
			if (go.activeInHierarchy && go.name == name && (touchable == null || touchable(go))) return go;
		return null;
	}
}
