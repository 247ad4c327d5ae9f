/*
 * Keeps a width-by-height grid of peg slots, where null means empty, and fills every empty slot
 * whenever the board manager enters its RefillPegs state. The refill coroutine creates the new
 * pegs, tweens them down into place, then decides how many of them become red or green and reports
 * each one to the peg manager. _refillPegs is shared between the coroutine and the tween-complete
 * callback: pegs are added when created and removed as they land, and the board is told the refill
 * is complete when the list empties. Removal events clear the slot and lower the special-peg
 * counts so the next refill can top them up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PegGrid : MonoBehaviour
{
    /// <summary>
    /// Added to _minX in Awake, so every peg's local X is shifted by this amount.
    /// </summary>
    private const float FuzzyOffsetX = 0.001f;

    public int width;
    public int height;
    public float intervalX;
    public float intervalY;
    public GameObject pegPrefab;
    /// <summary>
    /// Caps on special pegs present at once, checked against _redPegCount and _greenPegCount in
    /// RefillPegs; the chances are used only on refills after the first.
    /// </summary>
    public int maxSimultaneousRedPegs;
    public float redPegChance;
    public int maxSimultaneousGreenPegs;
    public float greenPegChance;
    public float newPegStartOffsetY;
    public float newPegTweenDelay;
    public float newPegTweenTime;

    private List<List<Peg>> _pegs;
    /// <summary>
    /// Pegs from the current refill whose tween hasn't finished yet.
    /// </summary>
    private List<Peg> _refillPegs = new List<Peg>();
    private bool _firstFill = true;
    private float _minX;
    private float _maxY;
    private int _totalPegCount;
    private int _redPegCount;
    private int _greenPegCount;

    private void Awake()
    {
        // Every slot starts as null, so the first refill fills the whole grid.
        _pegs = new List<List<Peg>>(width);
        for (int x = 0; x < width; x++)
        {
            List<Peg> column = new List<Peg>(height);
            _pegs.Add(column);
            for (int y = 0; y < height; y++)
                column.Add(null);
        }

        // Centres the grid on the local origin, e.g. width 5 and intervalX 1 give columns from -2
        // to 2, plus the fuzzy offset.
        _minX = (width - 1) * intervalX * - 0.5f + FuzzyOffsetX;
        // Row 0 is the top row, and y grows downward.
        _maxY = (height - 1) * intervalY * 0.5f;
        _totalPegCount = width * height;

        Managers.curatedRandomnessManager.refillPegs = true;

        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
        Managers.pegManager.OnPegRemoved += OnPegRemoved;
    }

    private void OnBoardStateChanged(BoardManager.State currentState)
    {
        if (currentState == BoardManager.State.RefillPegs)
            StartCoroutine(RefillPegs());
    }

    private IEnumerator RefillPegs()
    {
        Transform myTransform = transform;

        PegManager pegManager = Managers.pegManager;
        for (int x = 0; x < width; x++)
        {
            List<Peg> column = _pegs[x];
            for (int y = 0; y < height; y++)
            {
                if (column[y] == null)
                {
                    GameObject pegObj = GameObject.Instantiate(pegPrefab);
                    Transform pegTransform = pegObj.transform;
                    pegTransform.parent = myTransform;
                    pegTransform.localScale = Vector3.one;

                    // when tweening, account for board scale to know how far below the board to start the peg
                    float posX = _minX + x * intervalX + (y % 2) * intervalX * 0.5f;
                    float posY = _maxY - y * intervalY;
                    pegTransform.localPosition = new Vector3(posX, posY + newPegStartOffsetY);

                    Peg peg = pegObj.GetComponent<Peg>();
                    peg.gridX = x;
                    peg.gridY = y;
                    column[y] = peg;
                    _refillPegs.Add(peg);

                    Hashtable tweenArgs = new Hashtable();
                    tweenArgs.Add("y", - newPegStartOffsetY * Managers.boardManager.boardScale);
                    tweenArgs.Add("time", newPegTweenTime);
                    // Rows near the bottom and columns on the left start first, e.g. height 4 and
                    // delay 0.05 give 0.05 s for x 0, y 3 and 0.3 s for x 2, y 0.
                    tweenArgs.Add("delay", newPegTweenDelay * (height - y) + newPegTweenDelay * x);
                    tweenArgs.Add("oncomplete", "OnPegTweenComplete");
                    tweenArgs.Add("oncompletetarget", gameObject);
                    // The landing peg is passed back so OnPegTweenComplete can take it off the
                    // pending list.
                    tweenArgs.Add("oncompleteparams", peg);
                    iTween.MoveBy(pegObj, tweenArgs);
                }
            }
        }

        yield return null; // wait for full init: OnAwake()/Start()

        int refillPegsCount = _refillPegs.Count;
        int addRedPegsCount = maxSimultaneousRedPegs;
Debug.LogWarning("needed=" + addRedPegsCount + ", existing=" + _redPegCount);
        int addGreenPegsCount = maxSimultaneousGreenPegs;
        addRedPegsCount -= System.Math.Max(0, addRedPegsCount + _redPegCount - maxSimultaneousRedPegs);
        addGreenPegsCount -= System.Math.Max(0, addGreenPegsCount + _greenPegCount - maxSimultaneousGreenPegs);
Debug.LogWarning("BEFORE - redPegsCount=" + addRedPegsCount + ", greenPegsCount=" + addGreenPegsCount);
        // The first fill places the full quota, while later fills roll each remaining slot, so 2
        // slots at 0.5 chance give 0, 1 or 2 new pegs.
        if (!_firstFill)
        {
            int newRedPegCurrentCount = 0;
            for (int i = 0; i < addRedPegsCount; i++)
            {
                if (Random.value < redPegChance)
                    newRedPegCurrentCount++;
            }
            addRedPegsCount = newRedPegCurrentCount;

            int newGreenPegsCount = 0;
            for (int i = 0; i < addGreenPegsCount; i++)
            {
                if (Random.value < greenPegChance)
                    newGreenPegsCount++;
            }
            addGreenPegsCount = newGreenPegsCount;
        }
Debug.LogWarning("AFTER - redPegsCount=" + addRedPegsCount + ", greenPegsCount=" + addGreenPegsCount);
        if (addRedPegsCount > 0)
            pegManager.ColorRandomPegs(_refillPegs, Peg.Type.Red, addRedPegsCount);
        if (addGreenPegsCount > 0)
            pegManager.ColorRandomPegs(_refillPegs, Peg.Type.Green, addGreenPegsCount);

        // Counts types after colouring, so the totals include the pegs just coloured red or green.
        for (int i = 0; i < refillPegsCount; i++)
        {
            Peg peg = _refillPegs[i];
            switch (peg.type)
            {
                case Peg.Type.Red:
                    _redPegCount++;
                    break;
                case Peg.Type.Green:
                    _greenPegCount++;
                    break;
            }

            pegManager.NotifyPegAdded(peg);
        }
Debug.LogWarning("_redPegCount=" + _redPegCount);
        _firstFill = false;
    }

    private void OnPegTweenComplete(Peg peg)
    {
        // Only when the last tweened peg lands does the board get its completion signal.
        _refillPegs.Remove(peg);
        if (_refillPegs.Count <= 0)
        {
            Managers.boardManager.PegRefillComplete();
        }
    }

    private void OnPegRemoved(Peg peg)
    {
        // A removed peg gets -1 coordinates, so a second removal event for it leaves the grid and
        // counts unchanged.
        if (peg.gridX >= 0 && peg.gridY >= 0) // prevent double
        {
            _pegs[peg.gridX][peg.gridY] = null;
            peg.gridX = -1;
            peg.gridY = -1;

            switch (peg.type)
            {
                case Peg.Type.Red:
                    _redPegCount--;
Debug.LogWarning("_redPegCount=" + _redPegCount);
                    break;
                case Peg.Type.Green:
                    _greenPegCount--;
                    break;
            }
        }
    }
}
