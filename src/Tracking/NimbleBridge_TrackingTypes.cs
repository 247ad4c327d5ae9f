/*
 * Holds shared key constants and PinEvent, the builder every tracking event type extends. PinEvent
 * gathers fields into one JSONObject, placing the event name and core parameters under a nested
 * "core" object and all other fields at the top level. It appends a message to m_error for each
 * empty key or missing required value. Callers fill an event, then the service checks getError and
 * sends getJsonString only when no error was recorded. Optional adds skip default values unless
 * their allow flag is set.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

using Tracking;

namespace Tracking
{
    /// <summary>
    /// Constant key strings for player identifiers; nothing in this class reads them.
    /// </summary>
    public class PlayerId
    {
        public const string TRACKING_PIN_KEY_NUCLEUS_ID = "nucleus";
        public const string TRACKING_PIN_KEY_PERSONA_ID = "persona";
        public const string TRACKING_PIN_KEY_SYNERGY_ID = "synergy";
        public const string TRACKING_PIN_KEY_ACCOUNT_ID = "account_id";
        public const string TRACKING_PIN_KEY_GAME_ID = "game_id";
        public const string TRACKING_PIN_KEY_STORE_ID = "store_id";
    } // PlayerId

    /// <summary>
    /// Constant short key strings for context parameters; for example, the level key is "lev" and
    /// the play session id key is "psid".
    /// </summary>
    public class ContextParameters
    {
        public const string TRACKING_PIN_KEY_LEVEL = "lev";
        public const string TRACKING_PIN_KEY_LEVEL_NAME = "lev_name";
        public const string TRACKING_PIN_KEY_MODE_TYPE = "mode_type";
        public const string TRACKING_PIN_KEY_GAME_TYPE = "game_type";
        public const string TRACKING_PIN_KEY_GAME_MODE = "game_mode";
        public const string TRACKING_PIN_KEY_GAME_MAP = "map";
        public const string TRACKING_PIN_KEY_PLAY_SESSION_ID = "psid";
        public const string TRACKING_PIN_KEY_EXPERIMENT_INFO = "exp_info";
        public const string TRACKING_PIN_KEY_SUBSCRIPTIONS = "subs";
    } // ContextParameters

    public class PinEvent
    {
        /// <summary>
        /// Null until the first problem. Each failure appends a newline-terminated message, so one
        /// event can report several problems, and getError tests only for null.
        /// </summary>
        String m_error;
        /// <summary>
        /// The whole event as built so far; getJsonString serializes it.
        /// </summary>
        JSONObject m_eventData = new JSONObject();

        /// <summary>
        /// A null or empty name records "Invalid event name." and leaves core.en unset. The object
        /// is still constructed and can still take fields.
        /// </summary>
        public PinEvent(string eventName)
        {
            if (eventName != null && eventName.Length > 0)
            {
                m_eventData["core"]["en"] = new JSONString(eventName);
            }
            else
            {
                m_error += "Invalid event name.\n";
            }
        }

        /// <summary>
        /// The key and value must both be non-empty. On failure nothing is written and the method
        /// returns after one message. Example: key "status" with value "" appends "Null/empty value
        /// for key status\n".
        /// </summary>
        public void addRequiredParameterAsString(string key, string value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value == null || value.Length <= 0)
            {
                m_error += "Null/empty value for key " + key + "\n";
                return;
            }

            m_eventData[key] = value;
        }

        /// <summary>
        /// Same checks as the string version; each element is appended in order, so {"a","b"}
        /// becomes ["a","b"].
        /// </summary>
        public void addRequiredParameterAsStringArray(string key, string[] value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value == null || value.Length <= 0)
            {
                m_error += "Null/empty value for key " + key + "\n";
                return;
            }

            JSONArray jsonArray = new JSONArray();
            foreach (string str in value)
            {
                jsonArray.Add(str);
            }

            m_eventData[key] = jsonArray;
        }

        /// <summary>
        /// An empty map is an error here. Otherwise each entry is written as a JSON string under
        /// its own key.
        /// </summary>
        public void addRequiredParameterAsStringMap(string key, Dictionary<string,string> value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value == null || value.Count == 0)
            {
                m_error += "Null/empty value for key " + key + "\n";
                return;
            }

            JSONObject jsonMap = new JSONObject();
            if (value != null)
            {
                foreach(KeyValuePair<string, string> kvp in value)
                {
                    jsonMap[kvp.Key] = new JSONString(kvp.Value);
                }
            }

            m_eventData[key] = jsonMap;
        }

        /// <summary>
        /// There is no value check, so false is written, unlike addParameterAsBool.
        /// </summary>
        public void addRequiredParameterAsBool(string key, bool value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            m_eventData[key] = value;
        }
        
        public void addRequiredParameterAsUInt(string key, UInt32 value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // Stored as a double; every UInt32 value, up to 4294967295, fits exactly.
            m_eventData[key] = (System.Double)value;
        }

        public void addRequiredParameterAsJsonNode(string key, JSONNode value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // Rejects a null node and a node whose Value is null, recording the key in the error.
            if (value == null || value.Value == null)
            {
                m_error += "Null/empty value for key " + key + "\n";
                return;
            }

            m_eventData[key] = value;
        }

        /// <summary>
        /// The condition groups as (non-null and non-empty) or allowEmpty. Without the flag, empty
        /// values are skipped silently with no error.
        /// </summary>
        public void addParameterAsString(string key, string value, bool allowEmpty = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value != null && value.Length > 0 || allowEmpty)
            {
                m_eventData[key] = value;
            }
        }
        
        public void addParameterAsLong(string key, long value, bool allowZero = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value != 0 || allowZero)
            {
                // The long is converted to a double; magnitudes beyond 2^53 lose precision.
                m_eventData[key] = (System.Double)value;
            }
        }

        public void addParameterAsUInt(string key, UInt32 value, bool allowZero = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value != 0 || allowZero)
            {
                m_eventData[key] = (System.Double)value;
            }
        }

        public void addParameterAsFloat(string key, float value, bool allowZero = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value != 0f || allowZero)
            {
                m_eventData[key] = (float)value;
            }
        }

        public void addParameterAsBool(string key, Boolean value, bool allowFalse = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // Only true is written unless allowFalse is set.
            if (value || allowFalse)
            {
                m_eventData[key] = value;
            }
        }

        public void addParameterAsStringMap(string key, Dictionary<string,string> value, bool allowEmpty = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // With allowEmpty and a null map, an empty JSON object is written under the key.
            if ((value != null && value.Count > 0) || allowEmpty)
            {
                JSONObject jsonMap = new JSONObject();
                if (value != null)
                {
                    foreach(KeyValuePair<string, string> kvp in value)
                    {
                        jsonMap[kvp.Key] = new JSONString(kvp.Value);
                    }
                }
                m_eventData[key] = jsonMap;
            }
        }

        public void addParameterAsStringArray(string key, string[] value, bool allowEmpty = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // With allowEmpty and a null array, an empty JSON array is written; otherwise elements
            // are set by index in order.
            if ((value != null && value.Length > 0) || allowEmpty)
            {
                JSONArray jsonArray = new JSONArray();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; ++i)
                    {
                        jsonArray[i] = value[i];
                    }
                }
                m_eventData[key] = jsonArray;
            }
        }

        public void addParameterAsFloatArray(string key, float[] value, bool allowEmpty = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if ((value != null && value.Length > 0) || allowEmpty)
            {
                JSONArray jsonArray = new JSONArray();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; ++i)
                    {
                        jsonArray[i] = value[i];
                    }
                }
                m_eventData[key] = jsonArray;
            }
        }

        public void addParameterAsJsonNode(string key, JSONNode value, bool allowNull = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // With allowNull set, the value is written even when it is null.
            if ((value != null && value.Value != null) || allowNull)
            {
                m_eventData[key] = value;
            }
        }

        public void addParameterAsTimestamp(string key, DateTime value, bool allowZero = false)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            // new DateTime() is the default value and is treated as unset; allowZero writes it
            // anyway.
            if (!DateTime.Equals(value, new DateTime()) || allowZero)
            {
                // The time is converted to UTC first so the literal Z suffix holds.
                // ToUniversalTime treats an Unspecified kind as local, and the format drops
                // fractional seconds.
                m_eventData[key] = value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
        }

        public void addCoreParameter(string key, JSONNode value)
        {
            if (key == null || key.Length <= 0)
            {
                m_error += "Null/empty key\n";
                return;
            }

            if (value == null || value.Value == null)
            {
                m_error += "Null/empty value for key " + key + "\n";
                return;
            }

            // Written into the same core object as en, so the key "en" would replace the event
            // name.
            m_eventData["core"][key] = value;
        }

        public void setStatusCode(string statusCode)
        {
            addParameterAsString("status_code", statusCode);
        }

        /// <summary>
        /// Serializes the whole tree without looking at m_error, so callers check getError first,
        /// as the service's LogEvent does.
        /// </summary>
        public string getJsonString()
        {
            return m_eventData.ToString();
        }

        /// <summary>
        /// An empty error is returned when nothing was recorded. Otherwise the result is
        /// INVALID_ARGUMENT carrying all accumulated messages.
        /// </summary>
        public NimbleBridge_Error getError()
        {
            if (m_error == null)
            {
                return new NimbleBridge_Error();
            }

            return new NimbleBridge_Error(NimbleBridge_Error.Code.INVALID_ARGUMENT, m_error);
        }

        public void setCritical()
        {
            // The optional bool path writes true, so this always adds the flag.
            addParameterAsBool("_nimbleFlagCritical", true);
        }

    } // PinEvent
}
