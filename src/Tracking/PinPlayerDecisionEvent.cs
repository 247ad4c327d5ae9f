/*
 * Builds a "player_decision" analytics event. The constructor records gameplay duration, the
 * choice id, the offered choices as a string array and the chosen decision as required parameters.
 * The setters attach optional cumulative, round and decision timings plus instance, choice-type
 * and cinematic ids under short keys such as "cdur" and "cine_id".
 */
namespace Tracking
{
	public class PinPlayerDecisionEvent : PinEvent
	{
		public PinPlayerDecisionEvent(uint gameplayDuration, string choiceId, string[] choices, string decision) : base("player_decision")
		{
			addRequiredParameterAsUInt("gdur", gameplayDuration);
			addRequiredParameterAsString("choice_id", choiceId);
			addRequiredParameterAsStringArray("choices", choices);
			addRequiredParameterAsString("decision", decision);
		}

		public void setCumulativeGameplayDuration(uint duration)
		{
			addParameterAsUInt("cdur", duration);
		}

		public void setRoundGameplayDuration(uint duration)
		{
			addParameterAsUInt("rdur", duration);
		}

		public void setDecisionDuration(uint duration)
		{
			addParameterAsUInt("ddur", duration);
		}

		public void setInstanceId(string instanceId)
		{
			addParameterAsString("instance_id", instanceId);
		}

        public void setChoiceType(string choiceType)
        {
            addParameterAsString("choice_type", choiceType);
        }

		public void setCinematicId(string cinematicId)
		{
			addParameterAsString("cine_id", cinematicId);
		}
	}
}
