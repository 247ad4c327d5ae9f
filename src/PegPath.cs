/*
 * Base shape component holding an ordered peg list with shared spacing, styling and armor
 * settings; subclasses add dimensions and may report themselves as curved.
 */
using System.Collections.Generic;
using UnityEngine;

public class PegPath : MonoBehaviour
{
    public GameObject pegPrefab;
    public List<GameObject> pegs;

    public float customBrickYScale = 1f;

    public float distanceBetweenPegs;

    public bool isIndestructible;

    public Peg.BrickStyle brickStyle;

    public bool startArmored;
    public Peg.ArmorType armorType = Peg.ArmorType.None;

    public bool isClosedLoopForSlides;

    public virtual bool IsCurved { get { return false; } }

    /// <summary>
    /// Counts runs of slideThreshold consecutive non-null pegs; the count restarts at each null
    /// entry and after each complete run. With isClosedLoopForSlides set, the last leftover joins
    /// the first run's leftover, but only once a null has been seen. Example with threshold 3 and
    /// [A,B,null,C,D,E,F]: C,D,E make one slide, then F plus A,B make a second.
    /// </summary>
    public int GetNumSlidesPossible(int slideThreshold)
    {
        int slides = 0;
        int sectionSum = 0;
        bool isFirstGapInLoop = true;
        int pegsInFirstGap = 0;

        int pegCount = pegs.Count;

        for (int i = 0; i < pegCount; i++)
        {
            GameObject peg = pegs[i];
            
            if (peg == null) // this is to allow pegs to "skip",
            {
                sectionSum = 0; // reset the sum, we can't make a slide with this "skip"
                isFirstGapInLoop = false;
            }
            else
            {
				sectionSum++;

				if (isFirstGapInLoop)
				{
                    pegsInFirstGap++;
				}

				if (sectionSum == slideThreshold)
				{
					slides++;
					sectionSum = 0;
					if (isFirstGapInLoop)
						pegsInFirstGap = 0;
				}
                
            }
            
            
            
        }

        if ( isClosedLoopForSlides && !isFirstGapInLoop)
        {
            int total = sectionSum + pegsInFirstGap;

            if (total >= slideThreshold)
                slides++;
        }

        return slides;
    }

}
