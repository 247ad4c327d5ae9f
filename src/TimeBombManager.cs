/*
 * Tracks the registered time bombs and can add turns to all of them or make all of them explode.
 * It also counts defused bombs. An A/B test value becomes an additive turn modifier, applied to
 * each bomb when it registers and to all current bombs when new variables arrive.
 */
using System.Collections.Generic;
using UnityEngine;

using TimeBombList = System.Collections.Generic.List<TimeBomb>;

public class TimeBombManager : MonoBehaviour, ABTestable
{
    private const string ABTestVariableTimeBombTickAdditive = "time_bomb_tick_additive";

    private int _abTestBombTickAdditiveModifier = 0;
    private int _bombsDefused = 0;

    public TimeBombList timeBombs
    {
        get
        {
            return _timeBombs;
        }
    }
    
    private TimeBombList _timeBombs = new TimeBombList();

    private void Awake()
    {
        SharedManagers.abTestManager.RegisterTestable(this);
    }

    private void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    public void RegisterTimeBomb(TimeBomb timeBomb)
    {
        _timeBombs.Add(timeBomb);
        ApplyABTestsToBomb(timeBomb);
    }

    public void UnregisterTimeBomb(TimeBomb timeBomb)
    {
        _timeBombs.Remove(timeBomb);
    }

    public void AddTurnsToBombs(int turnsToAdd)
    {
        TimeBombList timeBombs = Managers.timeBombManager.timeBombs;
        for (int i = 0, timeBombSize = timeBombs.Count; i < timeBombSize; i++)
        {
            timeBombs[i].AddTurns(turnsToAdd);
        }
    }

    public void ExplodeBombs()
    {
        // Explode acts only on bombs at zero turns or fewer, so bombs that still have turns left
        // survive this call.
        for (int i = 0, numBombs = timeBombs.Count; i < numBombs; ++i)
        {
            timeBombs[i].Explode();
        }
    }

    // ABTestable
    public string GetABTestResourceID()
    {
        return null;
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        bool updated = false;
        foreach(string key in variables.Keys)
        {
            string value = variables[key];

            if (key == ABTestVariableTimeBombTickAdditive)
            {
                // Only this key is read; updated takes the conversion result for it.
                updated = ABTestManager.TryConvertValueAbsolute(value, ref _abTestBombTickAdditiveModifier);
            }
        }

        if(updated)
        {
            ApplyABTests();
        }
    }

    private void ApplyABTests()
    {
        for (int i = 0, count = timeBombs.Count; i < count; ++i)
        {
            ApplyABTestsToBomb(_timeBombs[i]);
        }
    }

    private void ApplyABTestsToBomb(TimeBomb bomb)
    {
        // With +2 and a bomb at 5 of 5 turns, the maximum becomes 7 and, since the count was
        // untouched, AddTurns raises it to 7. With -2 and 4 of 5 left, the maximum becomes 3, and
        // AddTurns(-2) gives min(3, 2) = 2.
        if(_abTestBombTickAdditiveModifier != 0)
        {
            int turnsRemaining = bomb.GetTurnsRemaining();
            bool unmodifed = turnsRemaining == bomb.turnsUntilExplosion;

            // add to end turns
            bomb.turnsUntilExplosion += _abTestBombTickAdditiveModifier;

            if (unmodifed ||    // o we're flipping the turn count
                turnsRemaining > bomb.turnsUntilExplosion) // or we're subtracting and we need to clamp to new numTurns
            {
                bomb.AddTurns(_abTestBombTickAdditiveModifier);
            }
        }
    }

    public void IncrementBombsDefused()
    {
        _bombsDefused++;
    }

    public int GetBombsDefused()
    {
        return _bombsDefused;
    }
}
