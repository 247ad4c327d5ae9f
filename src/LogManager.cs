/*
 * Sends log events as JSON POST requests to Loggly, but only when the server environment is not
 * live. Awake decides whether logging runs, resets the error budget and reports the active scene.
 * OnEnable then hooks Unity's log stream so that HandleLog turns errors, asserts and exceptions
 * into reports. Every report goes through log, which starts a coroutine that adds the time and
 * player id before posting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogManager : MonoBehaviour
{
	public string logglyURL = "https://logs-01.loggly.com/inputs/YOUR_LOGGLY_TOKEN/tag/peggleMobile/";
	public int maxExceptionsToLog = 10;

	private int _exceptionsLeftToLog;
	private string _supplementalInfoString;
	private bool loggingEnabled = true;

	private void Awake()
	{
		// This is decided once here, and OnEnable runs after Awake, so it subscribes only when
		// this is true.
		loggingEnabled = Platform.GetServerEnv() != EPlatform_Server_Environment.Server_Environment_Live;
		if (loggingEnabled)
		{
			_exceptionsLeftToLog = maxExceptionsToLog;

			Hashtable hashtable = new Hashtable();
			hashtable["event"] = "Level started";
			hashtable["level"] = SceneManager.GetActiveScene().name;
			this.log(hashtable);
		}
	}

	public void SetSupplementalInfoString(string s)
	{
		if (!loggingEnabled)
			return;

		_supplementalInfoString = s;
		// The text is meant for an error logged right after this call: the delayed callback clears
		// it, or HandleLog clears it once used.
		this.InvokeAsync(0.02f, () =>
		{
			_supplementalInfoString = null;
		});
	}

	public void log(string message)
	{
		if (loggingEnabled)
			StartCoroutine(DoRequest(logglyURL, message));
	}

	public void log(Hashtable hash)
	{
		if (loggingEnabled)
			StartCoroutine (DoRequestJSON (logglyURL, hash));
	}

	private IEnumerator DoRequest(string url, string message)
	{
		if (loggingEnabled)
		{
			Hashtable hash = new Hashtable ();
			hash ["message"] = message;

			PDebug.Log ("Sending message to Loggly: " + message);

			// Returns the JSON coroutine itself, so the caller's StartCoroutine runs it.
			return DoRequestJSON (url, hash);
		}
		else
		{
			return null;
		}
	}

	private IEnumerator DoRequestJSON (string url, Hashtable hash)
	{
		if (loggingEnabled)
		{
			// The round-trip "o" format gives an ISO 8601 UTC time.
			hash ["timestamp"] = DateTime.UtcNow.ToString ("o");
			hash ["user_id"] = PeggleUtil.Instance.EncryptedPlayerId;

			string json = MiniJSON.Json.Serialize (hash);
			byte[] postData = System.Text.Encoding.ASCII.GetBytes (json);
			Hashtable headers = new Hashtable ();
			headers ["Content-Type"] = "application/json";
			WWW www = new WWW (url, postData, headers);
			// Waits for the request to finish; a non-empty error string marks a failure.
			yield return www;
			if (!String.IsNullOrEmpty (www.error))
			{
				PDebug.Log ("Failure sending data to Loggly: " + www.error);
			}
			else
			{
				PDebug.Log ("Sent '" + json + "' to Loggly, response was: " + www.text);
			}
		}
	}

	private void OnEnable()
	{
		if (loggingEnabled)
			Application.logMessageReceived += HandleLog;
	}

	private void OnDisable()
	{
		if (loggingEnabled)
       		Application.logMessageReceived -= HandleLog;
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
        if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)         
		{
			// Post-decrement: with maxExceptionsToLog at 10, ten errors pass and the eleventh sees
			// 0 and is dropped.
			if (_exceptionsLeftToLog-- <= 0)
			{
				return;
			}

			Hashtable hash = new Hashtable ();
			hash ["level"] = type.ToString ();
			hash ["message"] = logString;
			hash ["extra_data"] = "Scene name " + SceneManager.GetActiveScene().name + ", details = ";
			if (type == LogType.Exception)
			{
				// When Unity supplies no trace, the current call stack is captured instead.
				if (String.IsNullOrEmpty (stackTrace))
					hash ["extra_data"] = hash ["extra_data"] + new System.Diagnostics.StackTrace ().ToString ();
				else
					hash ["extra_data"] = hash ["extra_data"] + stackTrace;
			}
			string deviceInfoString = SystemInfo.deviceModel + " - " + SystemInfo.deviceName + " - " + SystemInfo.deviceType;
			hash ["extra_data"] = hash ["extra_data"] + ", device info: " + deviceInfoString;

			if (_supplementalInfoString != null)
			{
				hash ["extra_data"] = hash ["extra_data"] + ", supplemental info: " + _supplementalInfoString;
				_supplementalInfoString = null;
			}

			this.log(hash);
		}
	}
}
