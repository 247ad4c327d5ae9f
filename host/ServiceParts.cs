// What the services' prefabs and objects hold (see Prefabs): declared after the dialogs.
using System;
using System.Linq;
using UnityEngine;

public static class ServiceParts {
	public static void Declare() {
		Prefabs.Values["AppInfoManager.forceUpdateDialogTitle"] = "ForceUpdateTitle";
		Prefabs.Values["AppInfoManager.forceUpdateDialogText"] = "ForceUpdateText";
		Prefabs.Values["DraperManager.protocol"] = "game";
		Prefabs.Values["DraperManager.productID"] = "game";
		// Friends' map positions: the map's friend indicators are kept by a manager on the map.
		Prefabs.Parts.TryGetValue("MetaMapBackgroundController.mapRoot", out Type[] mapRoot);
		Prefabs.Parts["MetaMapBackgroundController.mapRoot"] = (mapRoot ?? Type.EmptyTypes).Append(typeof(MetaMapFriendDataManager)).ToArray();
		Prefabs.ByField["friendPicPrefab"] = Prefabs.ByField["expandedFriendPicPrefab"] = new[] { typeof(MetaMapFriendIndicator) };
		// Facebook: the HUD's message buttons, the login dialog's button, the settings' log-out path.
		Prefabs.Clicks["MetaMapHUD.messagesButton"] = Prefabs.Clicks["MetaMapHUD.messagesFacebookButton"] = "OnMessageButtonRelease";
		Prefabs.Clicks["GUIFacebookLoginDialog.fbButton"] = "OnFacebookButtonRelease";
		Prefabs.Builders["facebookLoginDialogPrefab"] = Prefabs.Builders["facebookDialogPrefab"] = () => {
			GameObject go = Dialog("facebookLoginDialogPrefab", typeof(GUIFacebookLoginDialog));
			go.GetComponent<GUIFacebookLoginDialog>().contentLines = new[] { Label(go, "contentLine1"), Label(go, "contentLine2") };
			return go;
		};
		Prefabs.Parts["MetaMapFriendIndicator.picPlaceholder"] = new[] { typeof(tk2dUIItem), typeof(MeshRenderer) };
		Prefabs.Clicks["GUIMetaMapPauseMenuDialog.facebookButton"] = "OnFBButtonRelease";
		Prefabs.Builders["fbLogOutDialogPrefab"] = () => Dialog("fbLogOutDialogPrefab", typeof(GUIFacebookLogOutPopUpDialog), "yesButton", "OnYesButtonRelease", "noButton", "OnNoButtonRelease");
		Prefabs.Builders["GUIFacebookLogOutPopUpDialog.warningDialogPrefab"] = () => Dialog("fbWarningDialogPrefab", typeof(GUIFacbookWarningDialog), "disconnectButton", "OnDisconnectRelease", "closeButton", "OnCloseRelease");
		// The message center: it shows its messages when its opening scale tween ends.
		Prefabs.Builders["msgCenterDialogPrefab"] = () => {
			GameObject go = Dialog("msgCenterDialogPrefab", typeof(MessageCenterDialog));
			go.AddComponent<TweenScale>().onFinished.Add(new EventDelegate(go.GetComponent<MessageCenterDialog>(), "OnScaleTweenFinished"));
			return go;
		};
		Prefabs.Parts["MessageCenterDialog.listContainer"] = new[] { typeof(UIGrid), typeof(UIScrollView) };
		Prefabs.Changes["MessageCenterRow.checkbox"] = "OnToggle";
		Prefabs.Changes["GUILifeBankDialog.livesNotificationCheckbox"] = "OnNotifcationCheckboxToggle";
	}

	static UILabel Label(GameObject parent, string name) => Prefabs.Child(parent, name, typeof(UILabel)).GetComponent<UILabel>();

	// A dialog prefab with buttons that its prefab holds but no field names: pairs of button name and handler.
	static GameObject Dialog(string name, Type type, params string[] buttons) {
		GameObject go = Prefabs.Make(name, type);
		for (int i = 0; i + 1 < buttons.Length; i += 2)
			Prefabs.Child(go, buttons[i], typeof(UIButton)).GetComponent<UIButton>().onClick.Add(new EventDelegate((MonoBehaviour)go.GetComponent(type), buttons[i + 1]));
		return go;
	}
}
