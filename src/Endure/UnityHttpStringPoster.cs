/*
 * Posts a string as a UTF-8 JSON body through Unity's WWW and returns the response text or error
 * text through callbacks. A singleton GameObject, created on first use, hosts the coroutines. Each
 * UploadString call starts its own coroutine, so several posts can be in flight at once and their
 * callbacks can arrive in any order.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Endure
{
    public class UnityHttpStringPoster : MonoBehaviour, HttpStringPoster
    {
        public const string StaticInstanceName = "UnityHttpStringPoster";
        private static UnityHttpStringPoster _instance = null;

        /// <summary>
        /// In the editor the host object is not kept across scene loads. After a load destroys it,
        /// Unity's == null check is true and the next call creates a new one.
        /// </summary>
        public static UnityHttpStringPoster GetInstance()
        {
            if (_instance == null)
            {
                GameObject newObject = new GameObject(StaticInstanceName);
                if (!Application.isEditor)
                {
                    DontDestroyOnLoad(newObject);
                }
                _instance = newObject.AddComponent<UnityHttpStringPoster>() as UnityHttpStringPoster;
            }

            return _instance;
        }

        /// <summary>
        /// Without an errorCallback, a failed post is only logged.
        /// </summary>
        public void UploadString(string address, string data, Action<string> resultsCallback)
        {
            PDebug.Log("Posting: " + data);
            StartCoroutine(UploadStringCoroutine(address, data, resultsCallback));
        }

        public void UploadString(string address, string data, Action<string> resultsCallback, Action<string> errorCallback)
        {
            PDebug.Log("Posting: " + data);
            StartCoroutine(UploadStringCoroutine(address, data, resultsCallback, errorCallback));
        }

        private IEnumerator UploadStringCoroutine(string address, string data, Action<string> resultsCallback, Action<string> errorCallback = null)
        {
            var encoding = new System.Text.UTF8Encoding();

            Hashtable headers = new Hashtable();
            headers.Add("Accept", "application/json");
            headers.Add("Content-Type", "application/json");

            var www = new WWW(address, encoding.GetBytes(data), headers);

            yield return www;

            if (www.error == null)
            {
                if (resultsCallback == null)
                {
                    Debug.LogWarning("!!!!!!!!!! resultsCallback is null !!!!!!!!!!");
                }
                else
                {
                    resultsCallback(www.text);
                }
            }
            else
            {
                PDebug.LogError("Endure: error sending strings to the server! " + www.error);

                if (errorCallback != null)
                {
                    errorCallback(www.error);
                }
            }
        }
    }
}
