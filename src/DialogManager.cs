/*
 * Static helpers for dialogs: SpawnDialog instantiates a prefab and by default brings it in front
 * with NGUITools, and GetDrawOrder finds where a panel's background widgets end in its draw call
 * list.
 */
using UnityEngine;

public class DialogManager : MonoBehaviour
{
	#region Static
	public static GameObject SpawnDialog(GameObject prefab, bool bringForward = true)
	{
		GameObject dialog = (GameObject)Instantiate(prefab);
		if (bringForward)
		{
			NGUITools.BringForward(dialog);
		}

		return dialog;
	}

	// Returns the index after the highest draw call used by the background widgets, or -1 if none is used
	public static int GetDrawOrder(UIPanel panel, params UIWidget[] backgroundWidgets)
	{
		int drawCallCount = panel.drawCalls.Count;
		int firstDrawCallIndex = -1;
		int widgetCount = backgroundWidgets.Length;

		for (int i = 0; i < drawCallCount; ++i)
		{
			UIDrawCall panelDrawCall = panel.drawCalls[i];

			for (int j = 0; j < widgetCount; ++j)
			{
				UIWidget widget = backgroundWidgets[j];

				if (widget.drawCall == panelDrawCall)
				{
					firstDrawCallIndex = Mathf.Max(firstDrawCallIndex, i);
					break;
				}
			}
		}

		// e.g. with background widgets in draw calls 1 and 3 of five, the maximum is 3 and 4 is
		// returned.
		return firstDrawCallIndex < 0 ? firstDrawCallIndex : ++firstDrawCallIndex;
	}
	#endregion
}
