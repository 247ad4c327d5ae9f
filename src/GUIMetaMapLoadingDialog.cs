/*
 * Dialog shown while a level's content bundle is fetched. DownloadLevel resolves the bundle key,
 * then joins a running download, starts one through the level manager, or asks the player to
 * confirm. BundleManager events, filtered by that key, switch the text to a failure with a retry
 * button or to loading. SetLoadingText owns the animated dots: the downloading text starts the
 * coroutine, and any other text stops every coroutine.
 */
using System.Collections;
using UnityEngine;

public class GUIMetaMapLoadingDialog : MonoBehaviour
{
    private const string LoadingText          = "LOADING";
    private const string DownloadingText      = "DOWNLOADING";
    private const string FailureText          = "FAILED TO DOWNLOAD";
    private const string DownloadRequiredText = "DOWNLOAD REQUIRED TO CONTINUE";
    private const string RetryText            = "RETRY";
    private const string OKText               = "OK";

    private const float DownloadingTextDelay = 0.6f;

    public GameObject retryButton;
    public UILabel    retryButtonText;
    public UILabel    loadingText;

    private string _levelSceneName;
    private string _bundleKey;
    private bool _isLoading;
    // Use this for initialization
    private void Start()
    {
        BundleManager bundleManager = SharedManagers.bundleManager;
        // These events fire for every bundle, so each handler compares the key with _bundleKey
        // before reacting.
        bundleManager.OnLevelsDownloaded += OnLevelsDownloaded;
        bundleManager.OnBundleDownloadFailure += OnBundleDownloadFailure;
    }

    private void OnDestroy()
    {
        BundleManager bundleManager = SharedManagers.bundleManager;
        bundleManager.OnLevelsDownloaded -= OnLevelsDownloaded;
        bundleManager.OnBundleDownloadFailure -= OnBundleDownloadFailure;
    }

    private void OnBundleDownloadFailure(string key)
    {
        if (key == _bundleKey)
        {
            SetLoadingText(FailureText);
            retryButton.SetActive(true);
            retryButtonText.text = RetryText;
        }
    }

    private void OnLevelsDownloaded(string key)
    {
        if (key == _bundleKey)
        {
            SetLoadingText(LoadingText);
            // Once set, the close button is ignored until StartDownload clears it.
            _isLoading = true;
        }
    }

    public void DownloadLevel(string levelSceneName)
    {
        _levelSceneName = levelSceneName;
        
        BundleManager bundleManager = SharedManagers.bundleManager;
        _bundleKey = bundleManager.GetBundleKeyForLevel(levelSceneName);
        // A download for this bundle is already running, so the level is recorded as pending with
        // the level manager instead of a second download being started.
        if (bundleManager.IsDownloadingLevels(_bundleKey))
        {
            SetLoadingText(DownloadingText);
            retryButton.SetActive(false);
            SharedManagers.levelManager.SetPendingBundleLevelLoad(levelSceneName);
        }
        else if (bundleManager.CanAutoDownload())
        {
            StartDownload();
        }
        else
        {
            // Set directly rather than through SetLoadingText, so no dots animate; the retry
            // button is relabelled OK for this prompt.
            loadingText.text = DownloadRequiredText;
            retryButton.SetActive(true);
            retryButtonText.text = OKText;
        }
    }

    public void CloseButtonOnClick()
    {
        if (!_isLoading)
        {
            BundleManager bundleManager = SharedManagers.bundleManager;
            // A running download that could not have been started automatically is suspended
            // before the dialog closes.
            if (bundleManager.IsDownloadingLevels(_bundleKey) && !bundleManager.CanAutoDownload())
            {
                bundleManager.SuspendDownload();
            }

            Destroy(gameObject);
        }
    }

    public void StartDownload()
    {
        // Cleared so the close button works again when a retry starts.
        _isLoading = false;
        SetLoadingText(DownloadingText);
        retryButton.SetActive(false);
        SharedManagers.levelManager.LoadLevel(_levelSceneName, false);
    }

    private void SetLoadingText(string text)
    {
        loadingText.text = text;
        if (text == DownloadingText)
        {
            StartCoroutine(DownloadingTextCoroutine());
        }
        else
        {
            StopAllCoroutines();
        }
    }

    private IEnumerator DownloadingTextCoroutine()
    {
        while (true)
        {
            // Cycles through zero to three dots, one step every 0.6 seconds, until
            // StopAllCoroutines runs or the dialog is destroyed.
            for (int i = 0; i < 4; i++)
            {
                loadingText.text = DownloadingText + new string('.', i);
                yield return new UnityEngine.WaitForSeconds(DownloadingTextDelay);
            }
        }
    }
}
