/*
 * Boost that turns one randomly chosen blue peg purple once play is ready. Activate only
 * subscribes; the handler waits for the first ReadyToShoot state, picks an eligible peg, starts
 * the reveal effect and then unsubscribes itself, so it runs once.
 */
using UnityEngine;





public class ExtraPurplePegs : Boost
{
    public GameObject boostRevealFX;
    private Peg _boostedPeg;

    public override BoostType boostType
    {
        get { return BoostType.ExtraPurplePegs; }
    }

    public override void Activate()
    {
        Managers.boardManager.OnStateChanged += DetectFirstReadyToShoot;
    }

    void DetectFirstReadyToShoot(BoardManager.State state)
    {
        if (state == BoardManager.State.ReadyToShoot)
        {
            System.Collections.Generic.List<Peg> bluePegs = Managers.pegManager.FindAllBluePegs();

            // there has been times when the game freezes because it couldn't
            // find a blue peg so this loop has been added to attempt a limited
            // amount of random selections
            _boostedPeg = null;
            int tryCount = 0;
            // Draws are with replacement, so one peg can be drawn again; there are at most 100
            // draws, and if no blue pegs exist or none allows purple, no peg is changed.
            while (bluePegs.Count > 0 && tryCount++ < 100)
            {
                int index = Random.Range(0, bluePegs.Count);
                Peg candidate = bluePegs[index];

                if (candidate.purpleStatus != Peg.AllowedState.Disallowed)
                {
                    _boostedPeg = candidate;
                    break;
                }
            }

            if (_boostedPeg != null)
            {
                RevealBoostedPeg();
            }
            Managers.boardManager.OnStateChanged -= DetectFirstReadyToShoot;
        }
    }

    void RevealBoostedPeg()
    {
        // The effect is placed 0.1 units toward negative z from the peg; the peg becomes Purple
        // inside the effect's callback, while the sound is triggered right away.
        Managers.effectManager.PlayParticleEffect(boostRevealFX,
                                                  _boostedPeg.transform.position + Vector3.back * .1f,
                                                  delegate
        {
            _boostedPeg.type = Peg.Type.Purple;
        },
                                                  duration: EffectManager.GetComplexParticleEffectDuration(
                                                      boostRevealFX));
        Managers.soundManager.GreenPegCreated(_boostedPeg);
    }

    public override bool CanActivate()
    {
        // Needs a nonzero purple peg count and refillPegs turned off.
        return Managers.pegManager.purplePegsCount > 0 && !Managers.curatedRandomnessManager.refillPegs;
    }
}
