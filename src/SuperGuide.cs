/*
 * Lets an A/B test set how many turns the power stays active. It registers with the A/B test
 * manager in Awake and unregisters in OnDestroy. When variables arrive, only the shot-count key is
 * converted into numberOfTurnsActive through TryConvertValueAbsolute with MinTurnsActive; other
 * keys are ignored.
 */
using System.Collections.Generic;

public class SuperGuide : MasterPower, ABTestable
{
    const string ABTestVariableSuperGuideShotCount = "super_guide_shot_count";
    const int MinTurnsActive = 1;

    void Awake()
    {
        SharedManagers.abTestManager.RegisterTestable(this);
    }

    void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    public string GetABTestResourceID()
    {
        return null;
    }

    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        foreach (var variable in variables.Keys)
        {
            string webValue = variables[variable];
            switch (variable)
            {
                case ABTestVariableSuperGuideShotCount:
                    {
                        // Do range limit here..
                        ABTestManager.TryConvertValueAbsolute(webValue, ref numberOfTurnsActive, MinTurnsActive);
                        break;
                    }
            }
        }
    }
}
