/*
 * Builds a "sequence" analytics event for a played sequence. Category, gameplay duration and a
 * status from the nested Status constants are required. Setters attach optional type, subtype,
 * instance and sequence ids, durations, view mode and game clock under short keys.
 */
namespace Tracking
{
	public class PinSequenceEvent : PinEvent
	{
		/// <summary>
		/// Values for the required "status" parameter; callers pass these constants to the
		/// constructor so the logged strings stay the same across start, skip, complete and error
		/// events.
		/// </summary>
		public struct Status
		{
			public const string START = "start";
			public const string SKIP = "skip";
			public const string COMPLETE = "complete";
			public const string ERROR = "error";
		};

		public PinSequenceEvent(string category, uint gameplayDuration, string status) : base("sequence")
		{
			addRequiredParameterAsString("category", category);
			addRequiredParameterAsUInt("gdur", gameplayDuration);
			addRequiredParameterAsString("status", status);
		}

		public void setType(string type)
		{
			addParameterAsString("type", type);
		}

		public void setSubtype(string subtype)
		{
			addParameterAsString("sub_type", subtype);
		}

		public void setInstanceId(string instanceId)
		{
			addParameterAsString("instance_id", instanceId);
		}

		public void setCumulativeGameplayDuration(uint duration)
		{
			addParameterAsUInt("cdur", duration);
		}

		public void setRoundGameplayDuration(uint duration)
		{
			addParameterAsUInt("rdur", duration);
		}

		public void setSequenceId(string sequenceId)
		{
			addParameterAsString("seq_id", sequenceId);
		}

		public void setSequenceDuration(uint duration)
		{
			addParameterAsUInt("seq_dur", duration);
		}

		public void setViewMode(string viewMode)
		{
			addParameterAsString("view_mode", viewMode);
		}

		public void setGameClock(uint gameClock)
		{
			addParameterAsUInt("game_clock", gameClock);
		}
	}
}
