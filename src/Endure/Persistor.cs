#region

using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace Endure
{
    /// <summary>
    /// This class is used to save user-data to Endure. The request mirrors the load request: the
    /// account, the bucket, the protocol version, the server revision the last successful save
    /// produced, and the data. When the server holds another revision it refuses the save and sends
    /// its copy back; the copy is resolved against the attempt, handed to onLoaded and saved again.
    /// </summary>
    /// <typeparam name="T">The PersistableData subclass.</typeparam>
    public class Persistor<T> where T : PersistableData, new()
    {
        private const int VERSION = 2;
        private const string STATUS_JSON_KEY = "status";
        private const string REVISION_JSON_KEY = "rev";
        private const string DTO_JSON_KEY = "dto";
        private const string ACCOUNT_JSON_KEY = "account";
        private const string INTERVAL_JSON_KEY = "deltaInterval";

        private HttpStringPoster stringPoster;
        private string serverUri;
        private string lastSuccessfulSavePath;
        private FileWrapper fileWrapper;
        private IntervalChecker intervalChecker;
        private Func<T, T, T, T> resolve;
        private Action<T> onLoaded;
        internal TimeSpan interval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Should not be constructed directly.
        /// </summary>
        internal Persistor(HttpStringPoster httpStringPoster, string localDir, string serverUri, Func<T, T, T, T> resolve,
                           Action<T> onLoaded, IntervalChecker intervalChecker, FileWrapper fileWrapper)
        {
            stringPoster = httpStringPoster;
            this.serverUri = serverUri;
            lastSuccessfulSavePath = Path.Combine(localDir, "endure_" + new T().getServerBucket() + ".json");
            this.resolve = resolve;
            this.onLoaded = onLoaded;
            this.intervalChecker = intervalChecker;
            this.fileWrapper = fileWrapper;
        }

        /// <summary>
        /// Creates a Persistor that saves one bucket's PersistableData to the server.
        /// </summary>
        /// <param name="httpStringPoster">Something that can do asynchronous HTTP posts</param>
        /// <param name="localDir">Where the last successful save is kept</param>
        /// <param name="serverUri">The endure server URI</param>
        /// <param name="resolve">Merges (last successful save, attempted save, data on the server) into the data to keep</param>
        /// <param name="onLoaded">Receives the resolved data when the server held other data</param>
        public static Persistor<T> Create(HttpStringPoster httpStringPoster, string localDir, string serverUri,
                                          Func<T, T, T, T> resolve, Action<T> onLoaded)
        {
            return new Persistor<T>(httpStringPoster, localDir, serverUri, resolve, onLoaded,
                                    new IntervalCheckerImpl(new NowWrapper()), new FileWrapper());
        }

        /// <summary>
        /// Lets the next save through at once.
        /// </summary>
        public void ClearInterval()
        {
            intervalChecker.setLastEventTime(DateTime.MinValue);
        }

        public void save(Account account, T data, Action<EndureResponseStatus> saveCallback)
        {
            if (intervalChecker.tooSoon(interval))
            {
                saveCallback(EndureResponseStatus.RequestLimitExceeded);
                return;
            }

            intervalChecker.setLastEventTime();

            // The data is copied now, since the caller may change it while the post is in flight.
            IDictionary<string, object> lastSuccessful = readLastSuccessfulSave(account);
            long revision = lastSuccessful != null ? Convert.ToInt64(lastSuccessful[REVISION_JSON_KEY]) : 0;
            post(account, ObjectParser.toJsonDictionary(data), revision, lastSuccessful, true, saveCallback);
        }

        private void post(Account account, Dictionary<string, object> dto, long revision, IDictionary<string, object> lastSuccessful,
                          bool mayResolve, Action<EndureResponseStatus> saveCallback)
        {
            var request = new Dictionary<string, object>();
            request["execute"] = "save";
            request[ACCOUNT_JSON_KEY] = account.Id;
            request["token"] = account.Token;
            request["type"] = account.AccountType;
            request["bucket"] = new T().getServerBucket();
            request["v"] = VERSION;
            request[REVISION_JSON_KEY] = revision;
            request[DTO_JSON_KEY] = dto;

            stringPoster.UploadString(serverUri, Json.Serialize(request),
                delegate(string x)
                {
                    Console.WriteLine("Endure: save response from server is " + x);
                    var response = Json.Deserialize(x) as IDictionary<string, object>;
                    EndureResponseStatus status = EndureResponseStatus.ServerError;
                    if (response == null || !response.ContainsKey(STATUS_JSON_KEY) ||
                        !Enum.TryParse(response[STATUS_JSON_KEY].ToString(), out status))
                    {
                        saveCallback(EndureResponseStatus.ServerError);
                        return;
                    }

                    if (response.ContainsKey(INTERVAL_JSON_KEY))
                    {
                        interval = TimeSpan.FromSeconds(Convert.ToInt32(response[INTERVAL_JSON_KEY]));
                    }

                    long serverRevision = response.ContainsKey(REVISION_JSON_KEY) ? Convert.ToInt64(response[REVISION_JSON_KEY]) : 0;
                    if (status == EndureResponseStatus.Success)
                    {
                        writeLastSuccessfulSave(account, serverRevision, dto);
                    }
                    else if (status == EndureResponseStatus.Conflict && mayResolve)
                    {
                        T onServer = toData(response[DTO_JSON_KEY] as IDictionary<string, object>);
                        T lastSave = lastSuccessful != null ? toData(lastSuccessful[DTO_JSON_KEY] as IDictionary<string, object>) : default(T);
                        T resolved = resolve(lastSave, toData(dto), onServer);
                        Dictionary<string, object> resolvedDto = ObjectParser.toJsonDictionary(resolved);
                        onLoaded(resolved);
                        post(account, resolvedDto, serverRevision, lastSuccessful, false, saveCallback);
                        return;
                    }
                    saveCallback(status);
                },
                delegate(string error)
                {
                    saveCallback(EndureResponseStatus.ServerError);
                });
        }

        private static T toData(IDictionary<string, object> dto)
        {
            var data = new T();
            ObjectParser.setObjectFieldsFromJsonDictionary(data, dto);
            return data;
        }

        /// <summary>
        /// The last successful save is kept only for the account that made it.
        /// </summary>
        private IDictionary<string, object> readLastSuccessfulSave(Account account)
        {
            try
            {
                var saved = Json.Deserialize(fileWrapper.ReadAllText(lastSuccessfulSavePath)) as IDictionary<string, object>;
                if (saved != null && account.Id.Equals(saved[ACCOUNT_JSON_KEY]))
                {
                    return saved;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private void writeLastSuccessfulSave(Account account, long revision, Dictionary<string, object> dto)
        {
            var saved = new Dictionary<string, object>();
            saved[ACCOUNT_JSON_KEY] = account.Id;
            saved[REVISION_JSON_KEY] = revision;
            saved[DTO_JSON_KEY] = dto;
            try
            {
                fileWrapper.WriteAllText(lastSuccessfulSavePath, Json.Serialize(saved));
            }
            catch (Exception e)
            {
                Console.WriteLine("Endure: could not keep the last successful save: " + e.Message);
            }
        }
    }
}
