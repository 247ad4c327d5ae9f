/*
 * Runs a loading transition around a level load. DoTransitionIn scales the spinner up, pulses it,
 * fades in a white fill, and then invokes the caller's callback. When Unity reports the new level
 * loaded, the spinner is repositioned and, after transitionOutDelay seconds, scaled back down
 * while the fill fades out, then hidden. The localized loading word is rendered into the spinner
 * material's render texture by a helper text mesh and camera. Flags checked in Update start the
 * exit and force completion if the exit tween does not report back.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoadingSpinner : MonoBehaviour
{
	private void Awake()
	{
		// The helper and the spinner itself start inactive; DoTransitionIn reactivates the
		// spinner.
		this._loadingTextHelper = (GameObject)UnityEngine.Object.Instantiate(this.loadingTextHelper);
		this._loadingTextHelper.transform.parent = base.transform;
		this._loadingTextHelper.SetActive(false);
		this._transform = base.transform;
		base.gameObject.SetActive(false);
	}

	private void Start()
	{
		MeshRenderer[] componentsInChildren = base.GetComponentsInChildren<MeshRenderer>();
		int i = 0;
		int num = componentsInChildren.Length;
		while (i < num)
		{
			// A render queue of 10000 draws these materials after normal scene geometry; reading
			// .material gives each renderer its own material copy.
			componentsInChildren[i].material.renderQueue = 10000;
			i++;
		}
		this._WaitThenDoTransitionOutFlag = false;
		this._DoTranistionOutAnimFlag = false;
		this._WaitThenDoTransitionOutTime = DateTime.MinValue;
		this._TransitionOutAnimWaitTime = DateTime.MinValue;
	}

	private string GetLocalizedString(string id)
	{
		string currentLocale = Platform.GetCurrentLocale();
		// Brazilian Portuguese is matched by full locale before falling back to the language name;
		// unlisted languages get English.
		if (currentLocale == "pt-BR")
		{
			return "Carregando";
		}
		string currentLanguage = Platform.GetCurrentLanguage();
		switch (currentLanguage)
		{
		case "German":
			return "Laden";
		case "French":
			return "Chargement";
		case "Italian":
			return "Caricamento";
		case "Spanish":
			return "Cargando";
		default:
			return "Loading";
		}
	}

	private void InitializeLoadingTextRenderTexture()
	{
		// A non-null texture means the text is already rendered; HandleApplicationPause clears it
		// to force a re-render.
		if (this._renderTexture != null)
		{
			return;
		}
		this._loadingTextHelper.SetActive(true);
		tk2dTextMesh componentInChildren = this._loadingTextHelper.GetComponentInChildren<tk2dTextMesh>();
		componentInChildren.text = this.GetLocalizedString("LoadingScreenID") + "...";
		componentInChildren.Commit();
		Camera componentInChildren2 = this._loadingTextHelper.GetComponentInChildren<Camera>();
		componentInChildren2.aspect = 1f;
		Texture mainTexture = this.loadingSpinnerMaterial.mainTexture;
		if (mainTexture is RenderTexture)
		{
			this._renderTexture = (mainTexture as RenderTexture);
		}
		else
		{
			this._renderTexture = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB32);
			this.loadingSpinnerMaterial.mainTexture = this._renderTexture;
		}
		float x = componentInChildren.GetComponent<Renderer>().bounds.size.x;
		Transform transform = componentInChildren.gameObject.transform;
		Vector3 localScale = transform.localScale;
		// Scales the text so its rendered width becomes 0.95 units; for example, a measured width
		// of 1.9 halves the scale.
		localScale *= 0.95f / x;
		transform.localScale = localScale;
		componentInChildren2.targetTexture = this._renderTexture;
		// One manual render fills the texture; the helper is then hidden so it is not drawn again.
		componentInChildren2.Render();
		this._loadingTextHelper.SetActive(false);
	}

	public void HandleApplicationPause(bool isPaused)
	{
		if (!isPaused)
		{
			// On resume the reference is dropped so the next DoTransitionIn redraws the text,
			// reusing the render texture already on the material.
			this._renderTexture = null;
		}
	}

	private void OnLevelWasLoaded(int unityLevelIndex)
	{
		// Measures from when TransitionInComplete ran the callback until this level finished
		// loading.
		this._levelLoadTime = Time.realtimeSinceStartup - this._loadLevelStartTime;
		Vector3 localPosition = this._transform.localPosition;
		if (Application.loadedLevelName == "metamap")
		{
			localPosition.y = 0f;
		}
		else
		{
			localPosition.y = -0.6f;
		}
		this._transform.localPosition = localPosition;
		// The exit is scheduled rather than started here; Update compares the time each frame.
		this._WaitThenDoTransitionOutTime = DateTime.Now.AddSeconds((double)this.transitionOutDelay);
		this._WaitThenDoTransitionOutFlag = true;
	}

	private void Update()
	{
		if (this._WaitThenDoTransitionOutFlag)
		{
			TimeSpan timeSpan = DateTime.Now - this._WaitThenDoTransitionOutTime;
			if (timeSpan.TotalSeconds > 0.0)
			{
				PDebug.Log("TEST TEST: DoTransistionOut");
				this.DoTransitionOut();
				this._WaitThenDoTransitionOutFlag = false;
				// Arms a 5-second fallback that hides the spinner even if the exit tween's
				// oncomplete never fires.
				this._TransitionOutAnimWaitTime = DateTime.Now.AddSeconds(5.0);
				this._DoTranistionOutAnimFlag = true;
			}
		}
		if (this._DoTranistionOutAnimFlag)
		{
			TimeSpan timeSpan2 = DateTime.Now - this._TransitionOutAnimWaitTime;
			if (timeSpan2.TotalSeconds > 0.0)
			{
				this.TransitionOutComplete();
			}
		}
	}

	public void DoTransitionIn(Action callback)
	{
		this._callback = callback;
		this._transitionIn = true;
		this._transitionStartTime = Time.realtimeSinceStartup;
		base.gameObject.SetActive(true);
		this.InitializeLoadingTextRenderTexture();
		iTween.Stop(base.gameObject);
		AkInitializer.PostEvent("Play_Loading_Screen_In", base.gameObject);
		base.transform.localScale = new Vector3(this.startScale, this.startScale, 1f);
		Hashtable args = new Hashtable();
		args.Add("scale", new Vector3(this.endScale, this.endScale, 1f));
		args.Add("time", this.transitionTime);
		// iTween calls these methods by name on the target object, so renaming DoPulseTween,
		// TransitionInComplete, AlphaTweenUpdate or TransitionOutComplete breaks the chain.
		args.Add("oncomplete", "DoPulseTween");
		args.Add("oncompletetarget", base.gameObject);
		iTween.ScaleTo(base.gameObject, args);
	}

	private void DoPulseTween()
	{
		Hashtable args = new Hashtable();
		args.Add("amount", new Vector3(this.pulseAmount, this.pulseAmount, 1f));
		args.Add("time", this.pulseTime);
		args.Add("oncomplete", "TransitionInComplete");
		args.Add("oncompletetarget", base.gameObject);
		iTween.PunchScale(base.gameObject, args);
		Hashtable args2 = new Hashtable();
		args2.Add("from", 0f);
		args2.Add("to", 1f);
		args2.Add("time", this.pulseTime);
		args2.Add("onupdate", "AlphaTweenUpdate");
		args2.Add("onupdatetarget", base.gameObject);
		iTween.ValueTo(base.gameObject, args2);
	}

	private void AlphaTweenUpdate(float value)
	{
		// The tween always runs 0 to 1; during the exit it is inverted so the white fill fades out
		// instead of in.
		float alpha = (!this._transitionIn) ? (1f - value) : value;
		this.whiteFillSprite.color = new Color(1f, 1f, 1f, alpha);
	}

	private void TransitionInComplete()
	{
		// The callback runs at most once per DoTransitionIn, since it is cleared right after.
		if (this._callback != null)
		{
			this._loadLevelStartTime = Time.realtimeSinceStartup;
			this._callback();
			this._callback = null;
		}
	}

	public void DoTransitionOut()
	{
		this._transitionIn = false;
		iTween.Stop(base.gameObject);
		AkInitializer.PostEvent("Play_Loading_Screen_Out", base.gameObject);
		Hashtable args = new Hashtable();
		args.Add("scale", new Vector3(this.startScale, this.startScale, 1f));
		args.Add("time", this.transitionTime);
		// easeInExpo keeps the shrink slow at first and fast at the end.
		args.Add("easeType", iTween.EaseType.easeInExpo);
		args.Add("oncomplete", "TransitionOutComplete");
		args.Add("oncompletetarget", base.gameObject);
		iTween.ScaleTo(base.gameObject, args);
		Hashtable args2 = new Hashtable();
		args2.Add("from", 0f);
		args2.Add("to", 1f);
		args2.Add("time", this.transitionTime);
		args2.Add("onupdate", "AlphaTweenUpdate");
		args2.Add("onupdatetarget", base.gameObject);
		iTween.ValueTo(base.gameObject, args2);
	}

	private void TransitionOutComplete()
	{
		this._DoTranistionOutAnimFlag = false;
		base.gameObject.SetActive(false);
		// Total time since DoTransitionIn, logged with the level-load portion in parentheses.
		float num = Time.realtimeSinceStartup - this._transitionStartTime;
		Debug.LogWarning(string.Concat(new object[]
		{
			"---------- LEVEL TRANSITION TOOK ",
			num,
			" (",
			this._levelLoadTime,
			") SECONDS ----------"
		}));
	}

	public tk2dSprite whiteFillSprite;

	public float startScale;

	public float endScale;

	public float transitionTime;

	public float pulseTime;

	public float pulseAmount;

	public Material loadingSpinnerMaterial;

	public float transitionOutDelay;

	public GameObject loadingTextHelper;

	private const string MetamapSceneName = "metamap";

	private const float LevelsYOffset = -0.6f;

	private Transform _transform;

	private Action _callback;

	private bool _transitionIn;

	private float _transitionStartTime;

	private float _loadLevelStartTime;

	private float _levelLoadTime;

	private RenderTexture _renderTexture;

	private GameObject _loadingTextHelper;

	private const string LoadingScreenID = "LoadingScreenID";

	private const float TransitionOutAnimWaitSec = 5f;

	private bool _WaitThenDoTransitionOutFlag;

	private bool _DoTranistionOutAnimFlag;

	private DateTime _TransitionOutAnimWaitTime;

	private DateTime _WaitThenDoTransitionOutTime;
}
