/*
 * Serializable limits on how many green and orange pegs a group may hold, plus a running tally per
 * color. Init copies the public limits into per-type tables, storing orange under Peg.Type.Red,
 * and zeroes the tally. The other methods read and update those tables, so Init must run before
 * them.
 */
using System;
using System.Collections.Generic;
using RSG;
using UnityEngine;

[Serializable]
public class PegGroupParams
{
    public int minGreenPegs;
    public int maxGreenPegs;
    public int minOrangePegs;
    public int maxOrangePegs;
    public bool allowSecretPeg;
    
    private int _currentGreen;
    private int _currentOrange;

    private Dictionary<Peg.Type, int> _currentPegCounts;
    private Dictionary<Peg.Type, int> _minimumPegCounts;
    private Dictionary<Peg.Type, int> _maximumPegCounts;


    public PegGroupParams()
    {
    }

    #region Public Methods
    /// <summary>
    /// The tables exist only after this runs; calling it again rebuilds them from the current
    /// public fields and resets every tally to zero.
    /// </summary>
    public void Init()
    {
        _currentPegCounts = new Dictionary<Peg.Type, int>();
        _currentPegCounts.Add(Peg.Type.Green, 0);
        _currentPegCounts.Add(Peg.Type.Red, 0);

        _minimumPegCounts = new Dictionary<Peg.Type, int>();
        _minimumPegCounts.Add(Peg.Type.Green, minGreenPegs);
        _minimumPegCounts.Add(Peg.Type.Red, minOrangePegs);

        _maximumPegCounts = new Dictionary<Peg.Type, int>();
        _maximumPegCounts.Add(Peg.Type.Green, maxGreenPegs);
        _maximumPegCounts.Add(Peg.Type.Red, maxOrangePegs);
    }

    public int GetMinPegsForColor(Peg.Type pegColor)
    {
        if (_minimumPegCounts.ContainsKey(pegColor))
        {
            return _minimumPegCounts[pegColor];
        }
        else
        {
            return 0;
        }
    }

    public int GetMaxPegsForColor(Peg.Type pegColor)
    {
        if (_maximumPegCounts.ContainsKey(pegColor))
        {
            return _maximumPegCounts[pegColor];
        }
        else
        {
            return 0;
        }
    }

    public void IncrementPegCountForColor(Peg.Type pegColor)
    {
        if (_currentPegCounts.ContainsKey(pegColor))
        {
            _currentPegCounts[pegColor] += 1;
        }
    }

    /// <summary>
    /// Types missing from the tables count as unlimited: any type other than Green or Red returns
    /// true here, while GetMaxPegsForColor reports 0 for it. With maxGreenPegs 3, three increments
    /// of Green make 3 &lt; 3 false.
    /// </summary>
    public bool CurrentColorCountIsLessThanMax(Peg.Type pegColor)
    {
        if (_maximumPegCounts.ContainsKey(pegColor) && _currentPegCounts.ContainsKey(pegColor))
        {
            return _currentPegCounts[pegColor] < _maximumPegCounts[pegColor];
        }
        return true;
    }
    #endregion
}
