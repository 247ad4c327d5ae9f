using UnityEngine;

/// <summary>
/// Use this class to automatically load a level if a scene is placed in the
/// game, but does not have an associated "level" with it.
/// </summary>
public class SelectLevelWhenActive : MonoBehaviour
{
    public void Awake()
    {
        SharedManagers.levelManager.LoadLevel(levelToActivate, false);

        // Set the timestep modifier so that physics quality such as timestep is the same as when playing through the level flow.
        Managers.physLibManager.ApplyTimeStepModifier(0.1f);

        // Activate game text
        Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("LoadingLevelIDl", null) + " " + levelToActivate, Vector3.zero, 10.0f, ObjectPoolManager.PoolType.GameText_YourTurn);
    }

    public string levelToActivate;
}
