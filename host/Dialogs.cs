// The prefabs the game instantiates by field (dialogs, rows, icons, effects), with the component each carries.
using System;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

public static class Dialogs {
	static void On(Type t, params string[] fields) { foreach (string f in fields) Prefabs.ByField[f] = new[] { t }; }

	public static void Declare() {
		Prefabs.ByField.Clear(); Prefabs.Parts.Clear(); Prefabs.Values.Clear(); Prefabs.Builders.Clear(); Prefabs.Clicks.Clear(); Prefabs.Changes.Clear();
		On(typeof(LoadingSpinner), "loadingSpinnerPrefab");
		On(typeof(AgeGateTOSDialog), "AgeGatePrefabs");
		On(typeof(AdsPopUpButton), "adsButtonPrefab");
		On(typeof(AdsSpinnerDialog), "adsSpinnerDialog", "lootSpinnerPrefab", "adsConfirmationPrefab");
		On(typeof(GUIBoostConfirmationDialog), "boostConfirmationDialogPrefab");
		On(typeof(GUIBossBattleResultDialog), "bossBattleResultDialogPrefab");
		On(typeof(DailyChallengeButton), "challengeIconPrefab");
		On(typeof(ChallengeTutorialDialog), "challengeTutorialPrefab");
		On(typeof(CoinPurchaseFailed), "coinPurchaseFailedPrefab");
		On(typeof(CoinPurchaseSuccess), "coinPurchaseSuccessPrefab");
		On(typeof(CrewGateConfirmationDialog), "crewGateConfirmationDialogPrefab");
		On(typeof(GUICrewGateDialog), "crewGateDialogPrefab", "crewGateTimerDialogPrefab");
		On(typeof(CoinStoreFrontRow), "currencyRowPrefab");
		On(typeof(DailyChallengeDialog), "ChallengeManager.dialogPrefab");
		On(typeof(ReturningPlayerDialog), "endOfGameDialogPrefab", "returningPlayerDialog");
		On(typeof(MetaMapEventIcon), "eventIconPrefab");
		On(typeof(EventTutorialDialog), "eventTutorialPrefab");
		On(typeof(BoostUpsellDialog), "eventUpsellDialogPrefab", "purchaseUpsellPrefab");
		On(typeof(GUIFacebookLoginDialog), "facebookDialogPrefab", "facebookLoginDialogPrefab");
		On(typeof(GenericAlertDialog), "freeBoostGrantedDialogPrefab", "informationDialogPrefab");
		On(typeof(FriendSelectorRow), "friendRowPrefab");
		On(typeof(MetaMapHUD), "hudPrefabWithCoins");
		On(typeof(GUIInLevelPauseMenuDialog), "inLevelPauseMenuDialogPrefab");
		On(typeof(MetaMapIndicator), "indicatorPrefab");
		On(typeof(InstructionsDialog), "instructionsDialogPrefab");
		On(typeof(GUILifeBankDialog), "lifeBankDialogPrefab");
		On(typeof(GUIMetaMapLoadingDialog), "loadingDialogPrefab");
		On(typeof(ConsumableMasterBanner), "masterBannerPrefab");
		On(typeof(MasterDialog), "masterDialogPrefab");
		On(typeof(MasterHeartInfoDialog), "masterHeartConfirmationDialogPrefab", "masterHeartExpireDialogPrefab", "crewGateMasterHeartDialogPrefab");
		On(typeof(MessageCenterDialog), "msgCenterDialogPrefab");
		On(typeof(MessageCenterRow), "messageRowPrefab");
		On(typeof(ObjectiveBanner), "objectiveBannerPrefab");
		On(typeof(GUIMetaMapPauseMenuDialog), "pauseDialogPrefab");
		On(typeof(GUIPointOfLossDialog), "pointOfLossDialogPrefab", "pointOfLossBundleDialogPrefab", "pointOfLossFreeBoostDialogPrefab");
		On(typeof(GUIPostLevelDialog), "postLevelDialogPrefab");
		On(typeof(BossBattlePurchaseConfirmationDialog), "purchasePrefab");
		On(typeof(GUIQuitConfirmationDialog), "quitConfirmationDialogPrefab");
		On(typeof(FriendSelectorDialog), "selectorDialogPrefab", "selectorWithSearchDialogPrefab");
		On(typeof(CoinStoreFront), "storeFrontPrefab");
		On(typeof(StyleShotSplash), "styleShotSplashPrefab");
		On(typeof(EventSummaryDialog), "summaryDialogPrefab");
		On(typeof(EventIntroDialog), "playDialogPrefab", "waitDialogPrefab");
		On(typeof(EventRewardDialog), "rewardDialogPrefab");
		On(typeof(EventMaxRewardDialog), "maxRewardDialogPrefab");
		On(typeof(PointOfLossWarningDialog), "warningDialogPrefab");
		On(typeof(GUIFacebookLogOutPopUpDialog), "fbLogOutDialogPrefab");
		On(typeof(NotificationPreferencesDialog), "notificationsDialogPrefab");
		On(typeof(GUIUsageSharingDialog), "usageSharingDialogPrefab");
		On(typeof(GUIIntroDialog), "introDialogPrefab", "replayIntroDialogPrefab");
		On(typeof(StageRemixSpinDialog), "stageRemixSpinDialogPrefab", "altStageRemixSpinDialogPrefab");
		On(typeof(BucketPhoenix), "bucketPhoenixPrefab");
		On(typeof(DebugExplosion), "debugExplosionPrefab");
		On(typeof(SodaSpray), "sodaSprayPrefab");
		On(typeof(MasterPowerInShotTouchTargetController), "touchTargetBucketPrefab");
		On(typeof(tk2dSpriteAnimator), "explosionAnimPrefab");
		On(typeof(tk2dSprite), "levelShadePrefab");
		On(typeof(tk2dTiledSprite), "screenCrackPrefab");
		On(typeof(ParticleSystem), "particlePrefab");

		Part("MetaMapNode.lockedSprite", typeof(tk2dSprite), typeof(TapGesture), typeof(BoxCollider), typeof(TransformGesture));
		Part("MetaMapNode.unlockedSprite", typeof(tk2dSprite), typeof(tk2dUIItem), typeof(TransformGesture));
		Part("MetaMapBackgroundController.mapRoot");
		Part("LoadingSpinner.loadingTextHelper", typeof(tk2dTextMesh), typeof(Camera));
		Part("AgeGateTOSDialog.acceptBtn", typeof(UILabel));
		Part("MetaMapIndicator.profilePicPlaceholder", typeof(tk2dUIItem), typeof(MeshRenderer));
		ServiceParts.Declare();
		Prefabs.Changes["AgeGateTOSDialog.slider"] = "OnSliderValueChanged";
		Prefabs.Values["MetaMapManager.AgeGatePrefabs"] = new[] { AgeGate("AgeGateCOPPA", true), AgeGate("AgeGateToS", false), AgeGate("AgeGateCOPPAToS", true) };
	}

	static void Part(string field, params Type[] types) { Prefabs.Parts[field] = types; }

	static GameObject AgeGate(string name, bool slider) {
		GameObject go = Prefabs.Make(name, typeof(AgeGateTOSDialog));
		go.GetComponent<AgeGateTOSDialog>().hasAgeSlider = slider;
		return go;
	}
}
