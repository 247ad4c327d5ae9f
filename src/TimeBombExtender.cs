using UnityEngine;

public class TimeBombExtender : Boost
{
    public int turnsToAdd;

    public override BoostType boostType { get { return BoostType.TimeBombExtender; } }
	
	public override bool CanActivate()
	{
        return true;
    }

    public override void Activate()
    {
        // timebomb might be pegified/changed to normal peg/master power, so use 'AddTurnsToBombs' here which searches all the pegs
        Managers.timeBombManager.AddTurnsToBombs(turnsToAdd);
        // need to clear the snapshot again because we changed some values
        //  also it shouldn't just be possible to undo a usage of the boost
        Managers.boardManager.MakeASnapShot();
    }
}
