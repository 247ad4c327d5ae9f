// The prefabs the game instantiates by field (dialogs, rows, icons, effects), with the component each carries.
using System;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;

/// <summary>
/// Fills the shared Prefabs tables with the dialogs' and effects' fields, and keeps a private table
/// of unnamed buttons that it turns into prefab builders at the end of Declare.
/// </summary>
public static class Dialogs {
	/// <summary>
	/// Maps each field name to a one-type array; calling it again for a field replaces the earlier
	/// entry, so a field listed twice keeps its last type.
	/// </summary>
	static void On(Type t, params string[] fields) { foreach (string f in fields) Prefabs.ByField[f] = new[] { t }; }

	/// <summary>
	/// Game.Boot runs this before BoostPrefabs.Declare, which adds to the same tables; because this
	/// method clears them first, running it after the boosts would wipe their entries.
	/// </summary>
	public static void Declare() {
		// Every table starts empty, so a second boot rebuilds them from this code alone rather
		// than on top of a previous run's entries.
		Buttons.Clear(); Prefabs.Counts.Clear();
		Prefabs.ByField.Clear(); Prefabs.Parts.Clear(); Prefabs.Values.Clear(); Prefabs.Builders.Clear(); Prefabs.Clicks.Clear(); Prefabs.Changes.Clear();
		On(typeof(LoadingSpinner), "loadingSpinnerPrefab");
		On(typeof(AgeGateTOSDialog), "AgeGatePrefabs");
		On(typeof(AdsPopUpButton), "adsButtonPrefab");
		On(typeof(AdsSpinnerDialog), "adsSpinnerDialog", "lootSpinnerPrefab", "adsConfirmationPrefab");
		On(typeof(GUIBoostConfirmationDialog), "boostConfirmationDialogPrefab");
		On(typeof(GUIBossBattleResultDialog), "bossBattleResultDialogPrefab");
		On(typeof(ChallengeTutorialDialog), "challengeTutorialPrefab");
		On(typeof(CoinPurchaseFailed), "coinPurchaseFailedPrefab");
		On(typeof(CoinPurchaseSuccess), "coinPurchaseSuccessPrefab");
		On(typeof(CrewGateConfirmationDialog), "crewGateConfirmationDialogPrefab");
		On(typeof(GUICrewGateDialog), "crewGateDialogPrefab", "crewGateTimerDialogPrefab");
		On(typeof(CoinStoreFrontRow), "currencyRowPrefab");
		// A key with a type prefix; the builder loop at the end strips everything up to the first
		// dot to get the prefab's name.
		On(typeof(DailyChallengeDialog), "ChallengeManager.dialogPrefab");
		On(typeof(ReturningPlayerDialog), "endOfGameDialogPrefab", "returningPlayerDialog");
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

		// Part records the components of a named field inside another prefab, keyed "Type.field";
		// unlike On, it takes any number of types.
		Part("MetaMapNode.lockedSprite", typeof(tk2dSprite), typeof(TapGesture), typeof(BoxCollider), typeof(TransformGesture));
		Part("MetaMapNode.unlockedSprite", typeof(tk2dSprite), typeof(tk2dUIItem), typeof(TransformGesture));
		// With no types, the entry is an empty array.
		Part("MetaMapBackgroundController.mapRoot");
		Part("LoadingSpinner.loadingTextHelper", typeof(tk2dTextMesh), typeof(Camera));
		Part("AgeGateTOSDialog.acceptBtn", typeof(UILabel));
		Part("MetaMapIndicator.profilePicPlaceholder", typeof(tk2dUIItem), typeof(MeshRenderer));
		// The map: node stars, the HUD's coin counter, the settings and its dialogs.
		Prefabs.Counts["MetaMapNode.starSprites"] = 3;
		// The same key holds a count of 3 in Counts; this entry gives the components for it.
		Part("MetaMapNode.starSprites", typeof(tk2dSprite));
		Part("MetaMapHUD.currencyUI", typeof(MetaMapCoinUI));
		// The chained assignment gives both message buttons one handler.
		Prefabs.Clicks["MetaMapHUD.messagesButton"] = Prefabs.Clicks["MetaMapHUD.messagesFacebookButton"] = "OnMessageButtonRelease";
		// Each Buttons value is a list of "child:Method" pairs, split at the colon in AddButtons;
		// the key is the owning component's type name.
		Buttons["MetaMapHUD"] = new[] { "settingsButton:OnSettingsButtonRelease" };
		Buttons["MetaMapCoinUI"] = new[] { "addCoinButton:OnAddCoinPressed" };
		Prefabs.Clicks["GUIMetaMapPauseMenuDialog.musicBtn"] = "OnToggleMusicRelease";
		Prefabs.Clicks["GUIMetaMapPauseMenuDialog.sfxBtn"] = "OnToggleSoundFXRelease";
		Prefabs.Clicks["GUIMetaMapPauseMenuDialog.facebookButton"] = "OnFBButtonRelease";
		foreach (string dialog in new[] { "GUIMetaMapPauseMenuDialog", "GUIInLevelPauseMenuDialog" })
			foreach (string button in new[] { "musicBtn", "sfxBtn" }) Part(dialog + "." + button, typeof(SettingButton));
		Buttons["GUIMetaMapPauseMenuDialog"] = new[] { "notificationsButton:OnNotificationsButtonRelease", "resumeButton:OnResumeRelease" };
		Prefabs.Changes["NotificationPreferencesDialog.livesCheckbox"] = "OnLivesToggle";
		Prefabs.Changes["NotificationPreferencesDialog.challengeCheckbox"] = "OnChallengeToggle";
		Buttons["NotificationPreferencesDialog"] = new[] { "closeButton:OnCloseButtonRelease" };
		Prefabs.Clicks["GUIUsageSharingDialog.noButton"] = "OnCloseRelease";
		Buttons["GUIQuitConfirmationDialog"] = new[] { "quitButton:OnQuitButtonRelease", "playButton:OnPlayButtonRelease" };
		Buttons["ReturningPlayerDialog"] = new[] { "okButton:OnButtonPress" };
		Prefabs.Values["ReturningPlayerDialog.endOfGameNextMasterID"] = "MasterNameRoxy";
		// Lives and purchases: the life bank, boosts, the coin store and its rows and results.
		Prefabs.Clicks["GUILifeBankDialog.coinBuyButton"] = Prefabs.Clicks["GUILifeBankDialog.moneyBuyButton"] = "OnMoreLivesButtonRelease";
		Prefabs.Clicks["GUILifeBankDialog.askButton"] = "OnAskFriendsButtonRelease";
		Prefabs.Changes["GUILifeBankDialog.livesNotificationCheckbox"] = "OnNotifcationCheckboxToggle";
		Prefabs.Counts["GUIIntroDialog.introDialogBoosts"] = 3;
		// i runs 0 to 2 to match the count of 3 just above, while the handlers count from one:
		// introDialogBoosts[0].unlockedButton calls OnBoostButton1Toggle.
		for (int i = 0; i < 3; i++) Prefabs.Clicks["GUIIntroDialog.introDialogBoosts[" + i + "].unlockedButton"] = "OnBoostButton" + (i + 1) + "Toggle";
		Prefabs.Clicks["GUIBoostConfirmationDialog.coinBuyButton"] = Prefabs.Clicks["GUIBoostConfirmationDialog.moneyBuyButton"] = "OnBuyButtonRelease";
		Prefabs.Values["CoinStoreFront.productIdentifiers"] = new[] { "Coins_Tier1", "Coins_Tier2", "Coins_Tier3", "Coins_Tier4", "Coins_Tier5" };
		Prefabs.Clicks["CoinStoreFront.closeButton"] = "OnCloseButtonClosed";
		foreach (string price in new[] { "priceObject", "oldPriceObject", "newPriceObject" }) Part("CoinStoreFrontRow." + price, typeof(UILabel));
		Prefabs.Counts["CoinStoreFrontRow.icons"] = 5;
		Part("CoinStoreFrontRow.icons", typeof(UISprite));
		Buttons["CoinPurchaseSuccess"] = new[] { "continueButton:OnContinueButtonClicked" };
		Buttons["CoinPurchaseFailed"] = new[] { "closeButton:OnCloseButtonClicked", "retryButton:OnRetryButtonClicked" };
		// Events, challenges and the spinner, achievements.
		Prefabs.ByField["eventIconPrefab"] = new[] { typeof(BoxCollider), typeof(MetaMapEventIcon), typeof(UIPanel) };
		Prefabs.ByField["challengeIconPrefab"] = new[] { typeof(BoxCollider), typeof(DailyChallengeButton), typeof(UIPanel) };
		Prefabs.Values["EventManager.minRequiredUnlockedLevel"] = "level001";
		Prefabs.Clicks["MetaMapEventIcon.playButton"] = "OnClick";
		// Both dialogs share one array instance.
		Buttons["EventTutorialDialog"] = Buttons["ChallengeTutorialDialog"] = new[] { "closeButton:OnCloseButtonClicked" };
		Buttons["EventIntroDialog"] = new[] { "closeButton:OnClose" };
		Prefabs.Counts["EventIntroDialog.progressIcons"] = 7; // one per puzzle of the daily event
		Prefabs.Clicks["GUIPostLevelDialog.retryButtonCentered"] = "OnRetryButtonRelease";
		Buttons["EventRewardDialog"] = Buttons["EventMaxRewardDialog"] = Buttons["EventSummaryDialog"] = new[] { "okButton:OnDismiss" };
		Prefabs.Values["ChallengeManager.enabledAtLevel"] = "level002";
		var sets = new System.Collections.Generic.List<ChallengeSet>();
		// Only challenge types that IsRandomChallengeType accepts get a set, each offering amounts
		// of 3 or 5.
		foreach (ChallengeManager.ChallengeType t in Enum.GetValues(typeof(ChallengeManager.ChallengeType)))
			if (ChallengeManager.IsRandomChallengeType(t)) sets.Add(new ChallengeSet { challengeType = t, possibleAmounts = new System.Collections.Generic.List<int> { 3, 5 }, unlockedAtLevel = "" });
		Prefabs.Values["ChallengeManager.challengeDefinitions"] = sets;
		// Three levels map to one master each; a level missing from this list, such as level002,
		// has no entry.
		Prefabs.Values["ChallengeManager.masterLevelMapping"] = new System.Collections.Generic.List<MasterLevelMapping> {
			new MasterLevelMapping { levelName = "level000", masterChoices = new System.Collections.Generic.List<MasterPowersManager.MasterPowerID> { MasterPowersManager.MasterPowerID.BJORN } },
			new MasterLevelMapping { levelName = "level001", masterChoices = new System.Collections.Generic.List<MasterPowersManager.MasterPowerID> { MasterPowersManager.MasterPowerID.JIMMY } },
			new MasterLevelMapping { levelName = "level003", masterChoices = new System.Collections.Generic.List<MasterPowersManager.MasterPowerID> { MasterPowersManager.MasterPowerID.BLUE_YOURSELF } } };
		Prefabs.Counts["DailyChallengeDialog.rows"] = 6;
		Part("ChallengeRow.actionButton", typeof(UILabel));
		Part("ChallengeRow.facebookButton", typeof(UILabel));
		Buttons["DailyChallengeDialog"] = new[] { "closeButton:OnCloseButtonClicked" };
		// Taken from the dialog's own slice constant so the icon count follows it.
		Prefabs.Counts["AdsSpinnerDialog.sliceIcons"] = AdsSpinnerDialog.NUM_SLICES;
		Part("AdsSpinnerDialog.spinButton", typeof(UILabel));
		var icons = new System.Collections.Generic.List<RewardIcon>();
		// One icon per reward enum value, its sprite named after the value; for a value X the ids
		// are "RewardX" and "RewardXCount".
		foreach (AdsMissionControl.AdsRewardType r in Enum.GetValues(typeof(AdsMissionControl.AdsRewardType)))
			icons.Add(new RewardIcon { reward = r, spriteNames = new[] { r.ToString() }, singleItemLocalizationId = "Reward" + r, multipleItemLocalizationId = "Reward" + r + "Count", showQuantity = true });
		Prefabs.Values["AdsSpinnerDialog.rewardIcons"] = icons.ToArray();
		Part("HeartUIHelper.starBar", typeof(StarBar));
		// ServiceParts adds its entries here, after the tables are cleared and before the loop
		// below reads ByField, so its fields can also get button builders.
		ServiceParts.Declare();
		Prefabs.Changes["AgeGateTOSDialog.slider"] = "OnSliderValueChanged";
		// Three age gate prefabs are made now, not on demand; the first and third have the age
		// slider, whose changes go to OnSliderValueChanged.
		Prefabs.Values["MetaMapManager.AgeGatePrefabs"] = new[] { AgeGate("AgeGateCOPPA", true), AgeGate("AgeGateToS", false), AgeGate("AgeGateCOPPAToS", true) };
		// Registers a builder for every field whose types include one that has Buttons listed,
		// such as hudPrefabWithCoins through MetaMapHUD; fields with none get no builder from this
		// loop.
		foreach (var kv in new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, Type[]>>(Prefabs.ByField))
			if (Array.Exists(kv.Value, t => Buttons.ContainsKey(t.Name))) {
				// IndexOf gives -1 for a bare key, so the whole key stays: "hudPrefabWithCoins"
				// stays as is, while "ChallengeManager.dialogPrefab" becomes "dialogPrefab".
				string field = kv.Key.Substring(kv.Key.IndexOf('.') + 1);
				// Copied to locals declared in the loop body so each builder closes over its own
				// entry when it runs later.
				Type[] types = kv.Value;
				// Each call makes the prefab with these types and then adds the buttons to it.
				Prefabs.Builders[kv.Key] = () => AddButtons(Prefabs.Make(field, types));
			}
	}

	// Buttons the prefabs wire to a handler that no field names: "Type" -> "child:Method", a child whose UIButton calls it.
	static readonly System.Collections.Generic.Dictionary<string, string[]> Buttons = new System.Collections.Generic.Dictionary<string, string[]>();

	/// <summary>
	/// Walks every MonoBehaviour in the prefab, inactive children included, and looks each up by
	/// its exact type name, so a subclass does not pick up its base's buttons. For
	/// CoinPurchaseFailed it gives children closeButton and retryButton UIButtons whose clicks call
	/// OnCloseButtonClicked and OnRetryButtonClicked on that component.
	/// </summary>
	static GameObject AddButtons(GameObject prefab) {
		foreach (MonoBehaviour owner in prefab.GetComponentsInChildren<MonoBehaviour>(true))
			if (Buttons.TryGetValue(owner.GetType().Name, out string[] buttons))
				foreach (string b in buttons) {
					string[] p = b.Split(':');
					// The delegate names the method by string on the owner component, so a renamed
					// handler is not caught at compile time.
					Prefabs.Child(owner.gameObject, p[0], typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate(owner, p[1]));
				}
		// Returns the same object so the builder can return it directly.
		return prefab;
	}

	/// <summary>
	/// A later Part for the same field replaces the earlier types.
	/// </summary>
	static void Part(string field, params Type[] types) { Prefabs.Parts[field] = types; }

	/// <summary>
	/// Makes a named age gate prefab and sets whether its dialog shows the age slider.
	/// </summary>
	static GameObject AgeGate(string name, bool slider) {
		GameObject go = Prefabs.Make(name, typeof(AgeGateTOSDialog));
		go.GetComponent<AgeGateTOSDialog>().hasAgeSlider = slider;
		return go;
	}
}
