/*
 * Manages extra shooters built from shooterPrefab under the registry's spawned-shooter root. They
 * are created on activation, created or destroyed at each shot setup depending on whether the
 * power is active or was newly activated this shot, and destroyed on deactivation.
 */
using UnityEngine;

public class SpawnShooters : MasterPower
{
#pragma warning disable 649
    public GameObject shooterPrefab;
#pragma warning restore 649

    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
    {
        Managers.objectRegistry.spawnedShooterRoot.CreateShooters(shooterPrefab);
    }

    public override void OnShotSetup()
    {
        base.OnShotSetup();

        UpdateShooters();
    }

    public override void DeactivatePower()
    {
        base.DeactivatePower();

        Managers.objectRegistry.spawnedShooterRoot.DestroyShooters();
    }

    void UpdateShooters()
    {
        if (_activeDuringThisShot || _wasNewlyActivatedDuringThisShot)
        {
            Managers.objectRegistry.spawnedShooterRoot.CreateShooters(shooterPrefab);
        }
        else
        {
            Managers.objectRegistry.spawnedShooterRoot.DestroyShooters();
        }
    }
}
