/*
 * Holds game start until the Android expansion (OBB) file is present. It shows a loading spinner;
 * once the spinner has faded in, it creates the downloader and checks for the main OBB. If the OBB
 * is there, OnLoadOBB extracts the sound banks and loads nextScene. Otherwise isObbLoadRequired is
 * set and OnGUI draws a download prompt whose button starts FetchOBB and the same OnLoadOBB wait.
 * OnGUI draws only while that flag is true, and OnLoadOBB clears it after starting the scene load.
 */
using UnityEngine;
using System.Collections;

	public class DownloadObbExample : MonoBehaviour {
		private string expPath;
		private bool _firstRun = true;
		private bool alreadyLogged = false;
		
		public GameObject loadingSpinnerPrefab;
		public string nextScene;

		private bool downloadStarted = false;
		
		public GUISkin mySkin;
		private bool isObbLoadRequired = false;
		private IGooglePlayObbDownloader m_obbDownloader = null;
		
		void Start()
		{
			var instantiated = (GameObject)Instantiate( loadingSpinnerPrefab );
			var transform = instantiated.transform;
			// Setting parent keeps the world position, so the prefab's local offset is saved here
			// and restored after reparenting.
			var localPositionToPreserve = transform.localPosition;
			transform.parent = this.transform;
			transform.localPosition = localPositionToPreserve;
			transform.localScale = Vector3.one;
			
			LoadingSpinner screen = instantiated.GetComponent<LoadingSpinner>();
			screen.DoTransitionIn(OnLoadScreedAppeared);
		}

		void OnGUI() 
		{
			if(!isObbLoadRequired)
			{
				return;
			}

			GUI.skin = mySkin;

			// Where no downloader is available, only a notice is drawn and no button appears.
			if (!GooglePlayObbDownloadManager.IsDownloaderAvailable())
			{
				GUI.Label(new Rect(10, 10, Screen.width - 10, 20), "Use GooglePlayDownloader only on Android device!");
				return;
			}
			
			// Queried every GUI frame; a null path is shown as external storage being unavailable.
			expPath = m_obbDownloader.GetExpansionFilePath(); 
			if (expPath == null) 
			{
				GUI.Label(new Rect(10, 10, Screen.width - 10, 20), "External storage is not available!"); 
			} 
			else
			{
				mySkin.label.fontSize = Screen.width / 25;
				mySkin.button.fontSize = Screen.width / 25;

				GUI.Label(new Rect(10, Screen.height - 260, Screen.width - 20, 120), "Peggle needs to download game content. We recommend using a WiFi connection.",  mySkin.label);
				// Each click calls FetchOBB; only the first starts the OnLoadOBB coroutine.
				if (GUI.Button(new Rect(10, Screen.height - 140, Screen.width - 20, 100), "Start Download!", mySkin.button))
				{
					m_obbDownloader.FetchOBB();
					if (!downloadStarted) StartCoroutine (OnLoadOBB());
					downloadStarted = true;
				}
			}
		}
		
		private void OnLoadScreedAppeared()
		{
			m_obbDownloader = GooglePlayObbDownloadManager.GetGooglePlayObbDownloader();
			m_obbDownloader.PublicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
			
			if (IsObbLoaded())
			{
				StartCoroutine(OnLoadOBB());
			}
			else
			{
				isObbLoadRequired = true;
			}
		}
		/// <summary>
		/// Counts the OBB as loaded only when the expansion path exists and the main OBB path is
		/// non-empty.
		/// </summary>
		private bool IsObbLoaded()
		{
			var isObbLoaded = false;
			expPath = m_obbDownloader.GetExpansionFilePath();
			if(expPath!=null)
			{
				string mainPath = m_obbDownloader.GetMainOBBPath();
				isObbLoaded = !string.IsNullOrEmpty(mainPath);
			}
			return isObbLoaded;
		}
		
		/// <summary>
		/// Polls every 0.5 s, with no time limit, until the main OBB path is non-null. It then
		/// extracts the files, starts the async scene load and hides the prompt.
		/// </summary>
		IEnumerator OnLoadOBB ()
		{
			string mainPath = m_obbDownloader.GetMainOBBPath(); 
			while(mainPath == null) 
			{	
				yield return new WaitForSeconds(0.5f); 
				mainPath = m_obbDownloader.GetMainOBBPath();
				PDebug.Log ("waiting mainPath");
			};
			
			extractAssets();
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(nextScene);
			isObbLoadRequired = false;
		}
		
		public bool extractAssets()
		{
			string[] filenames = {"/Audio/GeneratedSoundBanks/Android/GlobalData.bnk","/Audio/GeneratedSoundBanks/Android/GlobalMusic.bnk","/Audio/GeneratedSoundBanks/Android/GlobalSfx.bnk","/Audio/GeneratedSoundBanks/Android/Init.bnk"};
			string[] directories = new string[]{"/StreamingAssets/Audio/GeneratedSoundBanks/Android/"};
			
			foreach (var dirname in directories)
			{
				var directoryPath = Application.persistentDataPath + dirname; 
				PDebug.Log ("Creating Directory: " + directoryPath);
				System.IO.Directory.CreateDirectory(directoryPath);
			}
			
			var pathToObb = "jar:file://"+m_obbDownloader.GetMainOBBPath()+"!/assets";
			foreach (var filename in filenames)
			{
				var currentFile = pathToObb + filename;          
				PDebug.Log ("Extracting file from: " + currentFile);
				WWW extractDB = new WWW (currentFile);
				// Spins on the calling thread until the read completes, so each file is fully
				// loaded before it is written.
				while(!extractDB.isDone) {}          
				PDebug.Log ("File found, length " + extractDB.bytes.Length);
				
				// This target path sits inside the directory created above, because every entry in
				// filenames lies under that folder.
				var extractPath = Application.persistentDataPath + "/StreamingAssets" + filename;          
				PDebug.Log ("Extracting to: " + extractPath);
				System.IO.File.WriteAllBytes (extractPath, extractDB.bytes);
				extractDB.Dispose();
				PDebug.Log ("Successfully extracted file");
			}
			
			return true;
		}}
