/*
 * Runs scripted, step-by-step tutorials on top of a lightbox that dims everything except
 * whitelisted objects. StartTutorial finds a tutorial by name and processes its first state.
 * Processing a state spawns or reuses the dialog and arrow, positions them, builds the lightbox,
 * and subscribes GoToNextState to clicks on whitelisted objects and on the dialog's next and back
 * buttons. GoToNextState removes those subscriptions and clears the lightbox before moving the
 * index. After the last state it ends the tutorial and destroys the spawned objects. A funnel
 * metrics event is sent at the start and at each step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LightboxAndWhitelist))]
public class TutorialHandler: MonoBehaviour 
{
	public List<Tutorial> tutorials;
	private LightboxAndWhitelist _lightbox;
	private GameObject _currentTutorialDialog;
	private GameObject _currentArrowGameObject;
	private Tutorial _currentTutorial;
	private int _currentStateIndex;
	/// <summary>
	/// Created in Start, so back-button registration depends on Start having run before a tutorial
	/// begins.
	/// </summary>
	private EventDelegate _GoToNextStateAsEventDelegate;
	/// <summary>
	/// Cached so that the same delegate instance is added and later removed from tk2d items. A new
	/// lambda each time could not be unsubscribed.
	/// </summary>
	private System.Action _goToNextStateAction;
	
	/// <summary>
	/// Increments on every reported step and is never reset, so numbering continues across
	/// tutorials run by this handler.
	/// </summary>
	private int telemetry_tutorial_step = 0;

	// Sometimes dialogs want to be able to put values into strings.
	// Setup the string and the replacement here.
	[NonSerialized]
	public Dictionary<string, string> replacements;

	void Start()
	{
		_GoToNextStateAsEventDelegate = new EventDelegate( this, "GoToNextState" );
	}

	public bool IsTutorialActive()
	{
		return (_currentTutorial != null);
	}

	public void StartTutorial( string name )
	{
		if (_currentTutorial != null)
		{
			// Only one tutorial may run at a time, and GoToNextState clears _currentTutorial after
			// the last state.
			throw new Exception("Starting a tutorial while one is still in progress");
		}
		
		if(_lightbox == null)
		{
			_lightbox = gameObject.GetComponent<LightboxAndWhitelist>();
		}

		// Returns the first tutorial whose name matches. An unknown name logs a warning and leaves
		// no tutorial active.
		_currentTutorial = GetTutorial( name );
		if (_currentTutorial == null)
		{
			Debug.LogWarning("_currentTutorial is null");
			return;
		}
		_currentStateIndex = 0;
		ProcessCurrentState();

		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "tutorial_step_" + telemetry_tutorial_step++, string.Empty, string.Empty, string.Empty, false);
	}

	public Tutorial GetTutorial( string tutorialName )
	{
		int len = tutorials.Count;
		for (int i = 0; i < len; i++)
		{
			Tutorial tutorial = tutorials[i];
			if (tutorial.name == tutorialName)
			{
				return tutorial;
			}
		}

		return null;
	}

	private void ProcessCurrentState()
	{
		CreateTutorialForCurrentState();
		RegisterCallbacksForCurrentState();
	}

	private void GoToNextState( GameObject thisJustNeededToCompileNGUICallbacks = null )
	{
		// Unsubscribing must happen before the index changes, because it reads the callbacks from
		// the state at the current index.
		UnregisterCallbacksForCurrentState();
		_lightbox.ClearLightbox();

		_currentStateIndex++;
		// Past the last state, the tutorial ends. The index becomes -1 and the dialog and arrow
		// are destroyed.
		if (_currentStateIndex >= _currentTutorial.states.Count)
		{
			_currentStateIndex = -1;
			_currentTutorial = null;
			DestroyStateGameObjects();
		}
		else
		{		
			ProcessCurrentState();
		}

		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "tutorial_step_" + telemetry_tutorial_step++, string.Empty, string.Empty, string.Empty, false);
	}

	private void DestroyStateGameObjects()
	{
		if (_currentTutorialDialog != null)
		{
			GameObject.Destroy(_currentTutorialDialog);
			_currentTutorialDialog = null;
		}
		if (_currentArrowGameObject != null)
		{
			GameObject.Destroy(_currentArrowGameObject);
			_currentArrowGameObject = null;
		}
	}

	private void CreateTutorialForCurrentState()
	{
		TutorialState state = _currentTutorial.states[_currentStateIndex];
		// When a state reuses the previous objects, the existing dialog and arrow are kept and are
		// only repositioned and updated below.
		if (!state.reuseObjectsFromPrevState)
		{
			DestroyStateGameObjects();
		}

		// whitelisted + the dialog and arrow
		List<GameObject> whitelisted = new List<GameObject>(state.whitelistedObjects);

		// A new dialog is spawned only when none survives from the previous state, and only if
		// this state has a prefab.
		if (_currentTutorialDialog == null)
		{
			if(state.dialogPrefab != null)
			{
				_currentTutorialDialog = DialogManager.SpawnDialog(state.dialogPrefab, true);
			}
		}
		if (_currentTutorialDialog != null)
		{
			Transform transform = _currentTutorialDialog.transform;
			transform.localPosition = state.dialogPosition;
			whitelisted.Add( _currentTutorialDialog );

			TutorialText text = _currentTutorialDialog.GetComponent<TutorialText>();
			if (text != null)
			{
				text.SetStringIDs( state.stringIDs, replacements );
			}
		}

		// The arrow is instantiated only if none is being reused. A reused arrow is repositioned
		// even if this state's useArrow is false.
		if (state.useArrow && _currentArrowGameObject == null)
		{	
			_currentArrowGameObject = GameObject.Instantiate(state.arrowPrefab);
		}
		if (_currentArrowGameObject != null)
		{
			Transform transform = _currentArrowGameObject.transform;
			transform.localPosition = state.arrowPosition;
			// Scale is applied to the first child rather than the root, so the arrow prefab needs
			// at least one child.
			transform.GetChild(0).localScale = state.arrowScale;
			transform.eulerAngles = state.arrowRotation;
			whitelisted.Add( _currentArrowGameObject );
		}

		// The whitelist passed here is a copy of the state's list plus the dialog and arrow, so
		// the state's own list is never changed.
		_lightbox.CreateLightbox( whitelisted.ToArray(), state.blacklistedObjects.ToArray() );
	}

	private void RegisterCallbacksForCurrentState()
	{
		TutorialState state = _currentTutorial.states[_currentStateIndex];

		// All whitelisted objects continue to the next state after they are clicked.
		List<GameObject> whitelisted = state.whitelistedObjects;
		// Only the state's own whitelisted objects get click handlers. The spawned dialog and
		// arrow are handled separately below.
		int len = whitelisted.Count;
		for (int i = 0; i < len; i++)
		{
			if (_lightbox.useNGUI)
			{
				UIEventListener uiEventListener = UIEventListener.Get(whitelisted[i]);
				if ( uiEventListener != null )
				{
					uiEventListener.onClick += GoToNextState;
				}

			}
			else
			{
				tk2dUIItem uiItem = whitelisted[i].GetComponent<tk2dUIItem>();
				if (uiItem != null)
				{
					// The lambda is created once, on first need, and reused for every item and
					// state.
					if (_goToNextStateAction == null)
					{
						_goToNextStateAction = () => GoToNextState(null);
					}
					uiItem.OnClick += _goToNextStateAction;
				}
			}
		}

		if (_currentTutorialDialog != null)
		{
			if (state.dialogHasNextButton)
			{
				UIButton button = _currentTutorialDialog.GetComponentInChildren<UIButton>();
				if (button != null)
				{
					UIEventListener uiEventListener = UIEventListener.Get(button.gameObject);
					if ( uiEventListener != null )
					{
						uiEventListener.onClick += GoToNextState;
					}
				}
			}

			if (state.dialogSupportsBackButton)
			{
				BackButton button = _currentTutorialDialog.GetComponentInChildren<BackButton>();
				if (button != null)
				{
					button.onClick.Add(_GoToNextStateAsEventDelegate);
				}
			}
		}
	}

	private void UnregisterCallbacksForCurrentState()
	{
		// Mirrors RegisterCallbacksForCurrentState exactly, so both methods must stay in step when
		// either one changes.
		TutorialState state = _currentTutorial.states[_currentStateIndex];

		// Remove all callbacks
		List<GameObject> whitelisted = state.whitelistedObjects;
		int len = whitelisted.Count;
		for (int i = 0; i < len; i++)
		{
			if (_lightbox.useNGUI)
			{
				UIEventListener uiEventListener = UIEventListener.Get(whitelisted[i]);
				if ( uiEventListener != null )
				{
					uiEventListener.onClick -= GoToNextState;
				}

			}
			else
			{
				tk2dUIItem uiItem = whitelisted[i].GetComponent<tk2dUIItem>();
				if (uiItem != null)
				{
					uiItem.OnClick -= _goToNextStateAction;
				}
			}
		}

		if (_currentTutorialDialog != null)
		{
			if (state.dialogHasNextButton)
			{
				UIButton button = _currentTutorialDialog.GetComponentInChildren<UIButton>();
				if (button != null)
				{
					UIEventListener uiEventListener = UIEventListener.Get(button.gameObject);
					if ( uiEventListener != null )
					{
						uiEventListener.onClick -= GoToNextState;
					}
				}
			}
			if (state.dialogSupportsBackButton)
			{
				BackButton button = _currentTutorialDialog.GetComponentInChildren<BackButton>();
				if (button != null)
				{
					button.onClick.Remove(_GoToNextStateAsEventDelegate);
				}
			}
		}
	}
}

[Serializable]
public class TutorialState
{
	public bool reuseObjectsFromPrevState;
	public GameObject dialogPrefab;
	public Vector3 dialogPosition;
	public bool dialogHasNextButton;
	public bool dialogSupportsBackButton;
	public bool useArrow;
	public GameObject arrowPrefab;
	public Vector3 arrowPosition;
	public Vector3 arrowScale;
	public Vector3 arrowRotation;
	public string[] stringIDs;

	public List<GameObject> whitelistedObjects;
	public List<GameObject> blacklistedObjects;
}

[Serializable]
public class Tutorial
{
	public string name;
	public List<TutorialState> states;
}
