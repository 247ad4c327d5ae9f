// The stage remix: before play the remix wheel picks the shooter's master by the tunables' weights, then play starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RemixTests {
	static MasterPowersManager.MasterPowerID Chosen(StageRemixSpinDialog d) =>
		(MasterPowersManager.MasterPowerID)typeof(StageRemixSpinDialog).GetField("_chosenMaster", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(d);

	// Into level004 past its intro dialog, where the remix wheel waits for the spin.
	static StageRemixSpinDialog Open(string dataDir = null) {
		// A null dataDir gives a fresh save folder. ReadTutorial closes the intro dialog's
		// tutorial on a first attempt, and playButton then brings up the remix wheel.
		Play.Start("level004", dataDir);
		Play.ReadTutorial();
		Play.Do("press playButton");
		// Returns null if no active object holds the remix dialog, so callers that read its name
		// or fields fail at once.
		return Play.Get<StageRemixSpinDialog>();
	}

	/// <summary>
	/// The bucket's x position shows whether play is running: it stays put while the wheel waits
	/// and moves once the level has started.
	/// </summary>
	static float BucketX => Managers.objectRegistry.bucket.transform.position.x;

	[Fact]
	public void SpinPicksTheShootersMasterAndPlayStarts() {
		StageRemixSpinDialog dialog = Open();
		Assert.Equal("stageRemixSpinDialogPrefab(Clone)", dialog.name);
		// Ten frames with the wheel open must leave the bucket where it was, proving play waits
		// for the spin.
		float x = BucketX;
		EngineDriver.RunFrames(10);
		Assert.Equal(x, BucketX);
		// A curved wheel: every slot stays on it while it spins.
		dialog.spline.ControlPoints.Clear();
		// Four fixed control points give a known curve, so every slot's position can be checked
		// against it while it spins.
		dialog.spline.ControlPoints.AddRange(new[] { new Vector3(-3f, 0f), new Vector3(-1f, 2f), new Vector3(1f, 2f), new Vector3(3f, 0f) });
		Play.Do("press spinButton");
		var moved = new HashSet<Vector3>();
		for (int f = 0; f < 60; f++) {
			EngineDriver.Step();
			foreach (GameObject slot in dialog.masterSlots) {
				Vector3 p = slot.transform.position;
				// A slot still at the dialog's own position has not begun to move and is left out
				// of the check.
				if (p == dialog.transform.position) continue; // not started yet
				float best = float.MaxValue;
				// Samples the spline at 601 evenly spaced parameters (0, 1/600 … 1) and keeps the
				// nearest distance. A slot counts as on the wheel within 0.02 of some sample.
				for (int i = 0; i <= 600; i++) best = Mathf.Min(best, Vector3.Distance(p, dialog.spline.Interpolate(i / 600f)));
				Assert.True(best < 0.02f, slot.name + " off the wheel at " + p);
				moved.Add(p);
			}
		}
		// More than 100 distinct positions over 60 frames shows the slots really travelled along
		// the curve.
		Assert.True(moved.Count > 100);
		// The reveal fades the slot that stopped at the wheel's start.
		GameObject revealed = null;
		// Waits up to 600 frames for the first slot whose sprite alpha drops below 1. The
		// assignment inside the lambda keeps that slot for the next check.
		Assert.True(EngineDriver.RunUntil(() => (revealed = Array.Find(dialog.masterSlots, s => s.GetComponent<UISprite>().alpha < 1f)) != null, 600));
		// Interpolate(0f) is the start of the wheel, where the revealed slot must have stopped.
		Assert.True(Vector3.Distance(dialog.spline.Interpolate(0f), revealed.transform.position) < 0.01f);
		MasterPowersManager.MasterPowerID chosen = Chosen(dialog);
		// ReadyToShoot within 1200 frames means the dialog has handed control over to play.
		Assert.True(EngineDriver.RunUntil(() => Managers.boardManager.state == BoardManager.State.ReadyToShoot, 1200));
		Assert.Equal(chosen, Managers.masterPowersManager.currentMasterPower.masterPowerID);
		Assert.Equal(chosen, Managers.masterPowersManager.defaultMasterPowerID); // the level's master from now on
		Assert.NotEqual(MasterPowersManager.MasterPowerID.NONE, chosen);
		Assert.Null(Play.Get<StageRemixSpinDialog>());
		x = BucketX;
		EngineDriver.RunFrames(10);
		// Once the dialog is gone the bucket moves, so play has started.
		Assert.NotEqual(x, BucketX);
		Assert.Empty(Play.Errors);
	}

	// data/defaultTunableData.json weighs level004's masters BJORN:1, JIMMY:0, BLUE_YOURSELF:3; weights that do not
	// match the wheel's masters fall back to equal ones.
	[Fact]
	public void PickFollowsTheTunableWeights() {
		StageRemixSpinDialog shown = Open();
		// Spawns 400 dialogs with the given masters. One Step lets them set up before
		// OnSpinButtonRelease is called directly on each and the chosen master is tallied. The
		// dialogs are destroyed and one more Step clears them before the next batch.
		Dictionary<MasterPowersManager.MasterPowerID, int> Spins(List<MasterPowersManager.MasterPowerID> masters) {
			var counts = new Dictionary<MasterPowersManager.MasterPowerID, int>();
			var dialogs = new List<StageRemixSpinDialog>();
			for (int i = 0; i < 400; i++) {
				StageRemixSpinDialog d = DialogManager.SpawnDialog(Managers.boardManager.GetStageRemixSpinDialogPrefab()).GetComponent<StageRemixSpinDialog>();
				d.stageRemixMasters = masters;
				dialogs.Add(d);
			}
			EngineDriver.Step();
			foreach (StageRemixSpinDialog d in dialogs) {
				d.OnSpinButtonRelease();
				counts[Chosen(d)] = counts.TryGetValue(Chosen(d), out int n) ? n + 1 : 1;
				UnityEngine.Object.Destroy(d.gameObject);
			}
			EngineDriver.Step();
			return counts;
		}
		var weighted = Spins(shown.stageRemixMasters);
		Assert.False(weighted.ContainsKey(MasterPowersManager.MasterPowerID.JIMMY));
		// With weights 1:0:3, BLUE_YOURSELF should win 3/4 of 400 spins, about 300; 270 to 330
		// leaves room for random spread.
		Assert.InRange(weighted[MasterPowersManager.MasterPowerID.BLUE_YOURSELF], 270, 330);
		var equal = Spins(new List<MasterPowersManager.MasterPowerID> { MasterPowersManager.MasterPowerID.BJORN, MasterPowersManager.MasterPowerID.JIMMY });
		// BJORN and JIMMY with no matching weights fall back to equal odds, so JIMMY should win
		// about 200 of 400.
		Assert.InRange(equal[MasterPowersManager.MasterPowerID.JIMMY], 170, 230);
	}

	[Fact]
	public void AlternateWheelOpensForItsABVariant() {
		string dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// The A/B resources file sets level004's stage_remix_1_variant to 1, which must open the
		// alternate wheel prefab.
		File.WriteAllText(Path.Combine(dir, "swrve_resources.json"), "{\"level004_tunables\":{\"stage_remix_1_variant\":\"1\"}}");
		Assert.Equal("altStageRemixSpinDialogPrefab(Clone)", Open(dir).name);
	}
}
