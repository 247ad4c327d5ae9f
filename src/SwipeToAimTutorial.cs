/*
 * While active, moves the shooter's cannon frame under this object at local z 0, shifts the guide
 * rect and every red peg or brick by zOffset, and sets the shooter's trail limit to 1.25. Each
 * frame the shooter aims at the hint hand's position scaled by the board scale, so the cannon
 * follows the animated hand. OnAdvance undoes each change by applying the opposite relative
 * offset, so it should run once, after Start; a second call would shift things again.
 */
using UnityEngine;
using System.Collections.Generic;

public class SwipeToAimTutorial : MonoBehaviour {
    public GameObject hand;

    Transform _cannonOriginalParent;
    Transform _cannonTransform;
    float _cannonOriginalZ;

    float _shooterOriginalTrailLimit;

    Transform _handTransform;
    Vector3 _handPosition;
    Shooter _shooter;

    List<Peg> _pegs;

    /// <summary>
    /// A single offset is shared by the pegs and the guide rect; restoring them applies its
    /// negative.
    /// </summary>
    const float zOffset = -6.0F;

	void Start()
	{
        _handTransform = hand.transform;
        _shooter = Managers.objectRegistry.primaryShooter;

        MoveCannonLayer();

        _shooterOriginalTrailLimit = _shooter.defaultTrailTimeLimit;
        _shooter.defaultTrailTimeLimit = 1.25f;

        MovePegs(zOffset);
	}

    void MoveCannonLayer()
    {
        _cannonTransform = _shooter.cannonFrame.transform;

        _cannonOriginalParent = _cannonTransform.parent;
        _cannonOriginalZ = _cannonTransform.localPosition.z;
        _cannonTransform.parent = transform;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, 0f);

        // The guide rect is shifted by the same amount as the pegs so it stays in the same layer
        // as them.
        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate += zOffset;
    }

    void RestoreCannonLayer()
    {
        _cannonTransform.parent = _cannonOriginalParent;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, _cannonOriginalZ);

        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate -= zOffset;
    }

    void MovePegs(float z)
    {
        // The list is re-read on every call, so pegs added to or removed from it between Start and
        // OnAdvance are moved only once.
        _pegs = Managers.pegManager.redPegsAndBricks;
        int pegCount = _pegs.Count;

        for (int i = 0; i < pegCount; i++)
        {
            Transform pegTransform = _pegs[i].transform;
            Vector3 pegPosition = pegTransform.position;
            pegPosition.z += z;
            pegTransform.position = pegPosition;
        }
    }

    void Update()
    {
        // The hand's world position is scaled by boardScale before aiming, so the aim point tracks
        // the hand at the board's scale.
        _shooter.AimAtWorldPoint(_handTransform.position * Managers.boardManager.boardScale);
    }

    public void OnAdvance()
    {
        // _handPosition is never set elsewhere, so its other components are zero and this aims the
        // shooter at the world origin.
        _handPosition.x = 0;
        _shooter.AimAtWorldPoint(_handPosition);

        RestoreCannonLayer();

        // Puts back the trail limit saved in Start, undoing the 1.25 override.
        _shooter.defaultTrailTimeLimit = _shooterOriginalTrailLimit;

        MovePegs(-zOffset);
    }
}
