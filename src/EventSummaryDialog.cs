/*
 * Shows an event summary: SetWinCount loads the localized string under WinCountID with the {WINS}
 * token replaced by the given count, and OnDismiss destroys the dialog.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventSummaryDialog : MonoBehaviour
{
    //
    // Fields
    //
    private const string WinCountID = "EventSummaryDialogWinCount";
    private const string WinsReplacement = "{WINS}";

    public UILabel description;

    //
    // Methods
    //
    public void SetWinCount(int winCount)
    {
        Dictionary<string, string> replacements = new Dictionary<string, string>();
        replacements.Add(WinsReplacement, winCount.ToString());
        description.text = SharedManagers.localizationManager.GetLocalizedString(WinCountID, replacements);
    }

    public void OnDismiss()
    {
        Destroy(gameObject);
    }
}
