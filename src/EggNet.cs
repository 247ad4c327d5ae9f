/*
 * Egg-catching net boost: activation spawns a net low on the board, lifts any fallen remaining
 * eggs onto it, and keeps it for a set number of turns. DeployNet caches the net's counter text
 * and the world positions of its LinePhysics children, which RescueEgg uses to pick a landing
 * height. Board state events count down completed shots, and DestroyNet removes the net and both
 * event handlers when turns run out or all objectives are satisfied.
 */
using System.Collections.Generic;
using UnityEngine;

public class EggNet : Boost
{
    public GameObject netPrefab;
    public int numberOfTurns = 3;
    public float netYPosition = -8.0f;
    public float eggThresholdY = -5.75f;

    private GameObject _net;
    private int _turnsRemaining;
    private Vector3[] _netLinePositions;
    private tk2dTextMesh _netCounter;
    /// <summary>
    /// Guards the countdown so that a ShotComplete seen before any shot has started since
    /// activation does not use up a turn.
    /// </summary>
    private bool _ballHasBeenShotAtLeastOnce;

    public override BoostType boostType
    {
        get { return BoostType.EggNet; }
    }

    public override void Activate()
    {
        // The net must exist first, since rescuing eggs reads its cached line positions.
        DeployNet();
        UpdateVisual();

        List<EggHatcher> eggs = Managers.eggHatcherObjective.GetRemainingEggs();
        int eggCount = eggs.Count;
        for (int i = 0; i < eggCount; i++)
        {
            EggHatcher egg = eggs[i];
            RescueEgg(egg);
        }

        Managers.eggHatcherObjective.RestoreDroppedEggs();
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
        Managers.objectivesManager.OnAllObjectivesSatisfied += DestroyNet;
        _ballHasBeenShotAtLeastOnce = false;
    }

    public void RescueEgg(EggHatcher egg)
    {
        if (egg == null || egg.Hatched) return;
		//Rescue the egg if it has fallen off screen (too far down).
		Vector3 pos = egg.gameObject.transform.position;
		PDebug.Log ("Egg position at " + pos.y);
		// Example: an egg at x 3, y -7 (below -5.75), nearest net point y -8, radius 0.5, is
		// placed at y -7.5, then clamped inside the walls.
		if (pos.y < eggThresholdY)
        {
			PDebug.Log ("Catching egg");
            Vector3 pos2 = egg.gameObject.transform.position;
            PhysShapeCircle physCircle = egg.GetPhysShape() as PhysShapeCircle;
            pos2.y = GetClosestNetY(pos.x) + physCircle.GetRadius();
            if (pos2.x < Managers.objectRegistry.leftWall.transform.position.x)
            {
                pos2.x = (Managers.objectRegistry.leftWall.transform.position.x + physCircle.GetRadius());
            }
            if (pos2.x > Managers.objectRegistry.rightWall.transform.position.x)
            {
				pos2.x = (Managers.objectRegistry.rightWall.transform.position.x - physCircle.GetRadius());
            }
            egg.ResetPosition(pos2);
        }
    }

    public override bool CanActivate()
    {
        return _net == null;
    }


    public bool IsActivated()
    {
        return _net != null;
    }


    private void OnBoardStateChanged(BoardManager.State currentState)
    {
        // While a lightning strike is active, state changes are ignored, so those shots neither
        // use turns nor count as the first shot.
        if (SharedManagers.boostManager.IsLightningStrikeActive())
        {
            return;
        }

        if (currentState == BoardManager.State.ShotComplete && _ballHasBeenShotAtLeastOnce)
        {
            // With 3 turns, the counter shows 2 and then 1, and the third completed shot destroys
            // the net.
            _turnsRemaining--;

            if (_turnsRemaining < 1)
            {
                DestroyNet();
            }
            else
            {
                UpdateVisual();
            }
        }
        else if (currentState == BoardManager.State.ShotInProgress)
        {
            _ballHasBeenShotAtLeastOnce = true;
        }
    }

    private void UpdateVisual()
    {
        _netCounter.text = _turnsRemaining.ToString();
        _netCounter.Commit();
    }

    private float GetClosestNetY(float xPosition)
    {
        // Linear scan for the point nearest in x only, keeping the earlier point on ties; needs at
        // least one stored position. Example: points at x -2, 0, 2 and xPosition 1.5 return the y
        // of x 2.
        Vector3 pos = _netLinePositions[0];
        float x = Mathf.Abs(_netLinePositions[0].x - xPosition);

        int linePositionCount = _netLinePositions.Length;
        for (int i = 1; i < linePositionCount; i++)
        {
            Vector3 linePosition = _netLinePositions[i];
            float xDistance = Mathf.Abs(_netLinePositions[i].x - xPosition);
            if (xDistance < x)
            {
                x = xDistance;
                pos = linePosition;
            }
        }

        return pos.y;
    }

    private void StoreLinePositions(GameObject net)
    {
        LinePhysics[] linePhysics = _net.GetComponentsInChildren<LinePhysics>();
        _netLinePositions = new Vector3[linePhysics.Length];
        for (int i = 0; i < linePhysics.Length; i++)
        {
            _netLinePositions[i] = linePhysics[i].transform.position;
        }
    }

    private void DeployNet()
    {
        if (_net == null)
        {
            _net = GameObject.Instantiate(netPrefab) as GameObject;
            Transform netTransform = _net.transform;
            Transform parent = Managers.objectRegistry.levelObjects.transform;
            // Scale is read before reparenting and written back after, so the prefab's local scale
            // is kept under the new parent.
            Vector3 scale = netTransform.localScale;
            Vector3 position = netTransform.position;
            netTransform.parent = parent;
            netTransform.localScale = scale;
            position.y = netYPosition;
            netTransform.localPosition = position;
            _netCounter = _net.GetComponentInChildren<tk2dTextMesh>();

            // Called after placement so the cached points are the final world positions.
            StoreLinePositions(_net);
        }
        // Runs even when the net already exists, refilling the turn count without spawning another
        // net.
        _turnsRemaining = numberOfTurns;
    }

    private void DestroyNet()
    {
        GameObject.Destroy(_net);
        _net = null;
        _netCounter = null;

        Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
        Managers.objectivesManager.OnAllObjectivesSatisfied -= DestroyNet;

        Managers.soundManager.EggNetDestroyed();
    }
}
