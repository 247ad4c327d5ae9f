/*
 * Shows a one-button dialog whose title, body and button text come from the localization manager,
 * filling the body's "{MASTER}" placeholder with the localized string for endOfGameNextMasterID.
 * Pressing the button runs an optional close callback, then destroys the dialog.
 */
using System.Collections.Generic;

public class ReturningPlayerDialog : UnityEngine.MonoBehaviour
{
    private const string titleLocalizationID = "ReturningPlayerDialogTitleID";
    private const string contentLocalizationID = "ReturningPlayerDialogDescriptionID";
    private const string buttonLocalizationID = "ReturningPlayerDialogButtonID";

    public UILabel title;
    public UILabel content;
    public UILabel buttonLabel;

	/// <summary>
	/// Read once, in Start, so it must be set before the first frame.
	/// </summary>
	public string endOfGameNextMasterID;

    private System.Action _onCloseCallback;

    // Start is called before the first frame update
    void Start()
    {
        LocalizationManager localizationManager = SharedManagers.localizationManager;

        Dictionary<string, string> replacements = new Dictionary<string, string>();
        // Only the body text gets replacements; the other lookups pass null.
        replacements["{MASTER}"] = localizationManager.GetLocalizedString(endOfGameNextMasterID, null);

        title.text = localizationManager.GetLocalizedString(titleLocalizationID, null);
        content.text = localizationManager.GetLocalizedString(contentLocalizationID, replacements);
        buttonLabel.text = localizationManager.GetLocalizedString(buttonLocalizationID, null);
    }

    public void SetOnCloseCallback(System.Action onCloseCallback)
	{
        this._onCloseCallback = onCloseCallback;
	}

    public void OnButtonPress()
	{
		// The callback is optional; without one, pressing only destroys the dialog.
		if (_onCloseCallback != null)
		{
            _onCloseCallback();
		}

		Destroy(this.gameObject);
	}
}
