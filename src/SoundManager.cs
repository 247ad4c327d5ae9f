/*
 * Gives game code one place to raise named sound cues, each passing the object, peg, flag or
 * number the cue concerns, but no body reads its arguments or does anything. Any cue can therefore
 * be called at any time, in any order, any number of times and with null arguments, and returns at
 * once with no effect.
 */
using UnityEngine;

/// <summary>
/// The level's sound cues. Sound is not played here, so every cue is heard by no one and the
/// manager keeps no state.
/// </summary>
public class SoundManager : MonoBehaviour {
	public enum AudioStates {
		LoadingLevel,
		Boss_Loading_Level
	}

	public void ActivateLightningBoltBoost() {
	}

	public void AutoCannonCollision(GameObject source) {
	}

	public void BaddieMoving(GameObject source) {
	}

	public void BallEnterWarp(GameObject ball) {
	}

	public void BallExitWarp(GameObject ball) {
	}

	public void BallInBucket(GameObject ball) {
	}

	/// <summary>
	/// x is not read, so any value is accepted.
	/// </summary>
	public void BallIntoAbyss(float x) {
	}

	public void BatrinaBreathGuide() {
	}

	/// <summary>
	/// The active flag is ignored; an on with no matching off leaves nothing running.
	/// </summary>
	public void BjornSlideGuide(bool active) {
	}

	public void BossBattleOutcome(bool playerWon) {
	}

	public void BuddyActivateMineCart() {
	}

	public void BuddyDeactivateMineCart() {
	}

	public void BuddyRocketCountdown() {
	}

	public void BuddyRocketFire() {
	}

	public void EggNetDestroyed() {
	}

	public void ExplodingBarrelCrack(GameObject source) {
	}

	public void ExplodingBarrelExplode(GameObject source) {
	}

	public void FirePitBurnBall(GameObject source) {
	}

	public void FirePitDestroyed(GameObject source) {
	}

	public void FireballCreated(GameObject ball) {
	}

	public void FireballHitPeg(GameObject ball) {
	}

	public void FrogExplode(GameObject source) {
	}

	public void FrogMoving(GameObject source) {
	}

	public void GreenPegCreated(Peg peg) {
	}

	/// <summary>
	/// Same parameters as PhysShapeContainer.HandleCollision, but this class does not implement
	/// that interface.
	/// </summary>
	public void HandleCollision(PhysShape collider, PhysShape collidee, float impactParameter) {
	}

	public void HiderToggle(bool open, GameObject source) {
	}

	public void IntroDialogOpen() {
	}

	public void LevelPaused() {
	}

	public void LevelUnpaused() {
	}

	public void LoadingNextBossLevel() {
	}

	public void MasterDialogBoxOpen(MasterDialogData data) {
	}

	public void MoverSnapRotate(GameObject source) {
	}

	public void OnBucketHit(PhysShape bucket) {
	}

	public void OnBumperHit(GameObject source) {
	}

	public void OnKeyHit(GameObject source) {
	}

	/// <summary>
	/// eventName is matched against nothing, so an unknown, empty or null name is accepted without
	/// error.
	/// </summary>
	public void PlayAnimationEvent(string eventName, GameObject source) {
	}

	public void PlayBLASTLetterPopup(GameObject source) {
	}

	public void PlayBossScoreTallyStart(bool playerWon) {
	}

	public void PlayCannonShot() {
	}

	public void PlayExtraBall() {
	}

	/// <summary>
	/// index is not read or range-checked, so a negative or too-large value is harmless.
	/// </summary>
	public void PlayFart(int index) {
	}

	public void PlayFeverHaloCollide(GameObject source) {
	}

	public void PlayFeverScoreTallyStop() {
	}

	public void PointOfLoss() {
	}

	public void PostDialogOpen(bool success) {
	}

	public void RainbowBallCreated(GameObject ball) {
	}

	public void RainbowBallHitPeg(GameObject ball) {
	}

	public void ReloadingLevel() {
	}

	public void RemixDialogOpen() {
	}

	public void RemixSpinStart() {
	}

	/// <summary>
	/// chosenMaster is ignored like the other arguments.
	/// </summary>
	public void RemixSpinStop(MasterPowersManager.MasterPowerID chosenMaster) {
	}

	public void RemixSpinTick(float distance) {
	}

	public void RespondToArmoredPegHitByBall(Peg peg, PhysShape toucher) {
	}

	public void RespondToPegHitByBall(Peg peg, PhysShape toucher, bool wasArmored) {
	}

	public void RoxySodaCanExplode(GameObject ball) {
	}

	public void RoxySodaCanHitPeg(GameObject peg) {
	}

	public void RoxySodaSprayStart(GameObject spray) {
	}

	public void ShelldonGoopGuide(bool active) {
	}

	public void ShelldonSlimeBallHit(Peg peg, PhysShape toucher, bool isArmored) {
	}

	public void ShelldonSlimeDrip(GameObject peg) {
	}

	public void SpiderReady(GameObject source) {
	}

	public void SpiderWebShoot(GameObject source) {
	}

	public void SpiderWebShotComplete(Peg targetPeg) {
	}

	public void SpiderWebbedPegHit(GameObject peg) {
	}

	/// <summary>
	/// Start and stop need not be paired: a stop without a start, or two starts in a row, changes
	/// nothing.
	/// </summary>
	public void StartBallFeverTrail(GameObject ball) {
	}

	/// <summary>
	/// Nothing to stop, as no cue starts a sound.
	/// </summary>
	public void StopAllSoundFX() {
	}

	public void StopBallFeverTrail(GameObject ball) {
	}

	public void SuperGuideActive(bool active) {
	}

	/// <summary>
	/// turnsRemaining may be zero or negative; it is not read.
	/// </summary>
	public void TimeBombCountDown(int turnsRemaining) {
	}

	public void TimeBombExplode(GameObject source) {
	}

	public void TriggerLightningBolt(GameObject effectPrefab, float x) {
	}

	public void TulaPetalFall(float x) {
	}

	/// <summary>
	/// The last cue, empty like the others.
	/// </summary>
	public void TulaSunBurst(float x) {
	}
}
