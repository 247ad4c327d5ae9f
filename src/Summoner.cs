/*
 * Spawns spawnCount copies of spawnPrefab at the activating peg when the power activates; each
 * copy is placed under the level objects root just in front of the peg and then told to pick a
 * target peg.
 */
using UnityEngine;


public class Summoner : MasterPower
{
#pragma warning disable 649
    public GameObject spawnPrefab;
    public int       spawnCount;
#pragma warning restore 649

    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
    {
        var origin = activatingPeg.transform.position;
        origin.z -= 0.1f;               // Slightly closer to camera


        for (int i = 0; i < spawnCount; i++)
        {
            Spawn(origin);
        }
    }

    void Spawn(Vector3 startPosition)
    {
        var spawn = Instantiate(spawnPrefab);
        var chickTransform = spawn.transform;
        var localRotation = chickTransform.localRotation;        // Store Z rotation
        var localScale = chickTransform.localScale;              // Store scale
        // Setting the parent keeps the world transform, which changes local rotation and scale, so
        // the values saved above are written back.
        chickTransform.parent = Managers.objectRegistry.levelObjectsTransform;
        chickTransform.position = startPosition;                 // Place near spawn location
        chickTransform.localRotation = localRotation;            // Reapply Z rotation
        chickTransform.localScale = localScale;                  // Reapply scale

        var baddie = spawn.GetComponent<BaddieTimebomb>();
        if (baddie.areCollisionsEnabled)
        {
            baddie.Toggle(Managers.physLibManager.GetWorld());
        }

        baddie.SelectTargetPeg();
    }
}
