/*
 * Builds a "survey" tracking event. The constructor records type, survey ID and status as required
 * parameters. Setters add wave number, language, completion flag, completion time and raw JSON
 * data as optional ones. The Status and CompleteFlag structs list the accepted strings for status
 * and for setCompleteFlag.
 */
using SimpleJSON;

namespace Tracking
{
	public class PinSurveyEvent : PinEvent
    {
        // Status values.
        public struct Status
        {
            public const string SENT            = "sent";
            public const string RECEIVED        = "received";
            public const string ERROR_STATUS    = "error";
            public const string SUBMITTED       = "submitted";
        }

        // CompleteFlag values.
        public struct CompleteFlag
        {
            public const string PARTIAL    = "partial";
            public const string COMPLETE   = "complete";
            public const string EMPTY      = "empty";
        }

        // Constructor and required parameters.
        public PinSurveyEvent(string type, string surveyId, string status) : base ("survey")
		{
			// Required Parameters
			addRequiredParameterAsString("type", type);
			addRequiredParameterAsString("survey_id", surveyId);
			addRequiredParameterAsString("status", status);
		}

        // Optional Parameters
        public void setWaveNumber(long waveNumber)
        {
            addParameterAsLong("wave_no", waveNumber);
        }
        public void setLanguage(string language)
        {
            addParameterAsString("lang", language);
        }
        public void setCompleteFlag(string completeFlag)
        {
            addParameterAsString("complete_flag", completeFlag);
        }
        public void setCompletionTime(uint duration)
        {
            // The duration is unsigned and sent under the short key "qtime"; no unit is fixed
            // here.
            addParameterAsUInt("qtime", duration);
        }
        public void setJsonData(JSONNode data)
        {
            // This key is the upper-case "JSON", unlike the lower-case keys the other setters use.
            addParameterAsJsonNode("JSON", data);
        }
    }
}
