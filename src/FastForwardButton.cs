using UnityEngine;
using System.Collections;

//The FastForwardButton is a button that, when held down, will speed up the physics time step until the button is released.
//You can only press the button when the ball is ready to shoot from a cannon and when the player is not
//already in fever mode
public class FastForwardButton : MonoBehaviour
{
    private const string FastForwardTweenInName = "FastForwardTweenIn";
    private const string FastForwardTweenOutName = "FastForwardTweenOut";

    private bool _buttonIsDown = false;

    void Start()
    {
        tk2dUIItem uiItem = GetComponent<tk2dUIItem>();
        uiItem.OnDown += OnDown;
        uiItem.OnUp += OnUp;

        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
    }

    private void OnBoardStateChanged(BoardManager.State currentState)
    {
        if ( _buttonIsDown && !CanDoFastForward() )
        {
            OnUp();
        }
    }

    private bool CanDoFastForward()
    {
        //you can only press the button when the ball is ready to shoot from a cannon and you're not already in fever mode
        var ballState = Managers.boardManager.state;
        return (ballState == BoardManager.State.ReadyToShoot || ballState == BoardManager.State.ReadyToShootFromSecondaryCannon) && (Managers.feverManager.state == FeverManager.State.Default);
    }

    void OnDown()
    {
        if ( CanDoFastForward() )
        {
            if(!_buttonIsDown) { 
                MetricsManager.telemetry_ffc += 1;
            }
            _buttonIsDown = true;
            DoFastForwardTween(true);
        }        
    }

    void OnUp()
    {
        _buttonIsDown = false; //it's ok if we go into this with false, it just means its already off
        DoFastForwardTween(false);
    }

    void DoFastForwardTween(bool tweenIn)
    {
        iTween.StopByName(FastForwardTweenInName);
        iTween.StopByName(FastForwardTweenOutName);

        Hashtable tweenParams = new Hashtable();
        tweenParams.Add("name", FastForwardTweenInName);
        tweenParams.Add("from", Managers.physLibManager.timeStepModifier);
        tweenParams.Add("to", tweenIn ? Managers.physLibManager.fastForwardTimeStepModifier : 1.0f);
        tweenParams.Add("time", Managers.physLibManager.fastForwardTweenTime);
        tweenParams.Add("onupdate", "OnFastForwardTweenUpdate");
        tweenParams.Add("onupdatetarget", gameObject);
        tweenParams.Add("oncomplete", tweenIn ? "OnFastForwardTweenInComplete" : "OnFastForwardTweenOutComplete");
        tweenParams.Add("oncompletetarget", gameObject);

        iTween.ValueTo(gameObject, tweenParams);
    }

    void OnFastForwardTweenInComplete()
    {
        Managers.physLibManager.ApplyTimeStepModifier(Managers.physLibManager.fastForwardTimeStepModifier);
    }

    void OnFastForwardTweenOutComplete()
    {
        Managers.physLibManager.UseDefaultTimeStep();
    }

    void OnFastForwardTweenUpdate(float newValue)
    {
        Managers.physLibManager.ApplyTimeStepModifier(newValue);
    }
}
