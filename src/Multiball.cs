using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// @module Powers
public class Multiball : MasterPower
{
    #region Config Vars
    //"IF true the Ball will be spawned with a Random direction. False the Ball will reflect off the incoming ball's line of trajectory.
    public bool randomDirection;
    //"If randomDirection is true the Ball's will have a constant velocity in all directions.
    public float constantVelocity;
    //"The sprite to use on the spawned ball.'
    public string multiballSpriteID;
    //"Number of balls to spawn.
    public int spawnBallCount = 2;
    public int superSpawnBallCount = 3;
    public float activationDelay = 0.2f;
    #endregion

    #region Internals
    Vector3 _pegPosition;
    float _pegRadius;
    int _actualSpawnBallCount;
    #endregion

    #region Activation Lifecycle

    override public void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
    {
        base.ActivationSetup(activatingPeg, activatingCollider);

        ActivatePowerHelper(_isSuperPower ? superSpawnBallCount : spawnBallCount, activatingPeg, activatingCollider);
    }

    private void ActivatePowerHelper(int actualSpawnBallCount, Peg activatingPeg, PhysShape activatingCollider)
    {
        _actualSpawnBallCount = actualSpawnBallCount;

        _pegPosition = activatingPeg.transform.position;
        PhysShape s = activatingPeg.GetPhysShape();
        if (s is PhysShapeCircle)
        {
            _pegRadius = (s as PhysShapeCircle).GetRadius();
        }
        else if (s is PhysShapePoly)
        {
            PhysShapePoly poly = (s as PhysShapePoly);
            float tempDiameter = Math.Max(Math.Abs(poly.mRight - poly.mLeft), Mathf.Abs(poly.mBottom - poly.mTop));
            _pegRadius = tempDiameter * 0.5f;
        }

        BoardManager bm = Managers.boardManager;
        bm.IncrementPendingBallCount(_actualSpawnBallCount);
        if (bm.state != BoardManager.State.ShotInProgress)
        {
            bm.SetState(BoardManager.State.ShotInProgress);
        }

        //Transition will not advance until all balls in currentData are done and all parked and all pending-balls are spawned    
        bm.shotCompleteLock.Acquire(this);

        StartCoroutine(SpawnBallsCoroutine(activatingCollider, activationDelay, activatingPeg));
    }

    private IEnumerator SpawnBallsCoroutine(PhysShape activatingCollider, float activationDelay, Peg activatingPeg)
    {
        yield return new WaitForSeconds(activationDelay);

        //This is to remove the peg from the playfield becuase its unintentionally left there normally.
        Managers.pegManager.RemovePeg(activatingPeg);
        yield return null;
        Managers.boardManager.DecrementPendingBallCount(_actualSpawnBallCount);

        for (int kIter = 0; kIter < _actualSpawnBallCount; kIter++)
        {
            //Spawn ball
            GameObject spawnObj = Managers.objectRegistry.primaryShooter.SpawnBall(_pegPosition, Managers.objectRegistry.levelObjects.transform);
            Ball spawnBall = spawnObj.GetComponent<Ball>();
            spawnBall.MarkDirty();
            

            SexyVector2 velocityVector = new SexyVector2();
            if (randomDirection || activatingCollider == null)
            {
                //Set to a random direction
                Vector3 randDir = UnityEngine.Random.onUnitSphere;
                velocityVector = new SexyVector2(randDir.x, randDir.y);
                velocityVector.Normalize();
                velocityVector *= constantVelocity;
            }
            else
            {
                velocityVector = activatingCollider.GetVelocity();
                velocityVector.x *= -1;
            }

            Vector3 uVelVec = velocityVector.ToUnityVec();

            //Fix ball position so that it doesnt immediately collide with the object that spawned it.
            Vector3 spawnBallPosition = _pegPosition + uVelVec.normalized * _pegRadius;
            spawnObj.transform.position = spawnBallPosition;
            var ballPhys = spawnBall.GetPhysShape();
            if (ballPhys != null)
            {
                ballPhys.SetVelocity(velocityVector);
                ballPhys.SetPos(spawnBallPosition.x, spawnBallPosition.y);
            }

            //Update sprite to visual indicator
            tk2dSprite spwnBallSprite = spawnBall.GetComponent<tk2dSprite>();
            spwnBallSprite.SetSprite(multiballSpriteID);
            spawnBall.AddToBoardManager();
        }

        Managers.boardManager.shotCompleteLock.Release(this);
    }


    #endregion
}
