/*
 * Posts a JSON load request for a set of player ids to a server and returns, through a callback, a
 * map from account id to the decoded data object. Loads are rate-limited: a call made before the
 * current interval has passed since the last successful load is refused without contacting the
 * server. A reply can also replace that interval, so each successful reply decides how soon the
 * next load may go out.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Endure.JsonFx.Json;

#endregion

namespace Endure
{
    /// <summary>
    /// This class is used to load user-data from Endure.
    /// </summary>
    /// <typeparam name="T">The PersistableData subclass.</typeparam>
    public class Loader<T> where T : PersistableData, new()
    {
        private const int VERSION = 2;
        private const string DATALIST_JSON_KEY = "data";
        private const string INTERVAL_JSON_KEY = "deltaInterval";

        private HttpStringPoster stringPoster;
        private string serverUri;
        public DateTime lastLoadTime;
        private IntervalChecker intervalChecker;
        /// <summary>
        /// Minimum gap between loads; it starts at 15 minutes and is replaced whenever a reply
        /// carries deltaInterval.
        /// </summary>
        internal TimeSpan interval = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Should not be constructed directly.
        /// </summary>
        internal Loader(HttpStringPoster httpStringPoster, string serverUri, IntervalChecker intervalChecker)
        {
            this.intervalChecker = intervalChecker;
            this.serverUri = serverUri;
            stringPoster = httpStringPoster;
        }

        /// <summary>
        /// Creates a Loader that can be used to ask for a server to load a particular bucket's PersistableData
        /// </summary>
        /// <param name="httpStringPoster">Something that can do asynchronous HTTP posts and invoke a completion callback in response</param>
        /// <param name="serverUri">The endure server URI</param>
        /// <returns>A loader that can be used to load a particular bucket</returns>
        public static Loader<T> Create(HttpStringPoster httpStringPoster, string serverUri)
        {
            return new Loader<T>(httpStringPoster, serverUri, new IntervalCheckerImpl(new NowWrapper()));
        }

        public void load(string[] playerIds, Action<EndureResponseStatus, IDictionary<string, T>> loadCallback)
        {
            // A refused call still invokes the callback, with an empty map and a
            // RequestLimitExceeded status.
            if (intervalChecker.tooSoon(interval))
            {
                loadCallback(EndureResponseStatus.RequestLimitExceeded,
                             new Dictionary<string, T>());
                return;
            }

            // A throwaway T is built only to ask which bucket its type belongs to, which is why T
            // must have a parameterless constructor.
            var loadExec = new LoadExecutable { accounts = playerIds, bucket = new T().getServerBucket(), v = VERSION };
            var postString = ObjectParser.toJsonDictionary(loadExec);
            var serialize = Json.Serialize((object)postString);

            Console.WriteLine("Endure: load request is " + serialize);
            stringPoster.UploadString(serverUri,
                                     serialize,
                                     delegate(string x)
                                     {
                                         Console.WriteLine("Endure: load response from server is " + x);
                                         var idToDto = new Dictionary<string, T>();
                                         // A reply that is not a JSON object still ends as a
                                         // success, with an empty map.
                                         var deserialize = Json.Deserialize(x) as IDictionary<string, object>;
                                         if (deserialize != null)
                                         {
                                             if (deserialize.ContainsKey(DATALIST_JSON_KEY))
                                             {
                                                 var loadResponses = deserialize[DATALIST_JSON_KEY] as IList<object>;

                                                 foreach (var response in loadResponses)
                                                 {
                                                     var dict = new LoadResponse<T>();
                                                     ObjectParser.setObjectFieldsFromJsonDictionary(dict, response as IDictionary<string, object>);
                                                     // If an account appears more than once in the list,
                                                     // its last entry wins.
                                                     idToDto[dict.account] = dict.dto;
                                                 }
                                             }

                                             if(deserialize.ContainsKey(INTERVAL_JSON_KEY))
                                             {
                                                 // The value is read as seconds: a deltaInterval of
                                                 // 300 gives a five-minute wait before the next load
                                                 // is allowed.
                                                 interval = TimeSpan.FromSeconds((int)Convert.ChangeType(deserialize[INTERVAL_JSON_KEY], typeof(int)));
                                             }
                                         }

                                         // Only a successful reply restarts the interval, so after
                                         // a server error the next load can be sent at once.
                                         intervalChecker.setLastEventTime();
                                         loadCallback(EndureResponseStatus.Success, idToDto);
                                     },
                                     delegate(string error)
                                     {
                                         // An error leaves both the interval and the last event
                                         // time unchanged.
                                         loadCallback(EndureResponseStatus.ServerError, new Dictionary<string, T>());
                                     });
        }
    }
}
