/*
 * Lets the player pick friends from a scrollable, searchable list for a request. ShowFriends
 * creates one row per ID under the list container, puts every ID in the selected set and lays out
 * the grid. Rows report checkbox changes through OnRowSelectChange, and both that and the
 * select-all toggle keep _selectedFriendIDs in step and refresh the send and select-all buttons.
 * Sending hands the selected IDs to OnFriendsSelected, after which a listener can call
 * ShowSendingState and then ShowResultState, and the confirm button destroys the dialog; with no
 * listener, send just destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendSelectorDialog : MonoBehaviour
{
	public delegate void FriendSelectorCallback(List<string> selectedFriendIDs);
	public event FriendSelectorCallback OnFriendsSelected;

	#region fields
	public UIButton sendButton;
	public UIButton closeButton;
	public UIButton confirmButton;
	public UIButton selectAllButton;
	public UILabel selectAllButtonText;
	public UILabel statusText;
	public GameObject listContainer;
	public UILabel titleText;
	public UIInput searchInput;

	[System.NonSerialized]
	public string telemetryGroup;

	[System.NonSerialized]
	public string telemetryLocation;

	[System.NonSerialized]
	public MessageData.RequestType requestType;

	private string _telemetryRequestTypeName;

	public GameObject friendRowPrefab;

	private List<FriendSelectorRow> _rows;
	/// <summary>
	/// ShowFriends starts this set with every friend ID, and UpdateButtons compares its size with
	/// the row count.
	/// </summary>
	private HashSet<string> _selectedFriendIDs;

	private const string SelectAllLocID = "HelpAFriendButtonSelectAll";
	private const string DeselectAllLocID = "HelpAFriendButtonDeselectAll";
	private string _localizedSelectAllText;
	private string _localizedDeselectAllText;

	private UIGrid _grid;
	private UIScrollView _scrollView;
	#endregion

	#region Init
	private void Awake ()
	{
		// Cached here because ResetGrid, reached from ShowFriends and from every search, needs
		// both components.
		_grid = listContainer.GetComponent<UIGrid>();
		_scrollView = listContainer.GetComponent<UIScrollView>();
	}

	private void Start()
	{
		_localizedSelectAllText = LocalizationManager.GetInstance().GetLocalizedString(SelectAllLocID);
		_localizedDeselectAllText = LocalizationManager.GetInstance().GetLocalizedString(DeselectAllLocID);
	}

	public void ShowFriends(List<string> friendIDs, MessageData.RequestType requestType, string titleLocalizationID, bool useSearch = true)
	{
		titleText.text = LocalizationManager.GetInstance().GetLocalizedString(titleLocalizationID);
		this.requestType = requestType;
		_telemetryRequestTypeName = requestType.ToString();

		int friendCount = friendIDs.Count;
		_rows = new List<FriendSelectorRow>(friendCount);
		_selectedFriendIDs = new HashSet<string>();

		for (int i = 0; i < friendCount; ++i)
		{
			GameObject row = (GameObject)Instantiate(friendRowPrefab);
			// Each row is parented to the container at the container's scale; the grid positions
			// it when ResetGrid runs.
			row.transform.parent = listContainer.transform;
			row.transform.localScale = listContainer.transform.localScale;
			row.transform.position = Vector3.zero;

			FriendSelectorRow friendRow = row.GetComponent<FriendSelectorRow>();
			friendRow.SetFriend(friendIDs[i], this);
			_rows.Add(friendRow);
			_selectedFriendIDs.Add(friendIDs[i]);

			row.SetActive(true);
		}
		
		statusText.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);

		UpdateButtons();

		if (searchInput != null)
		{
			searchInput.gameObject.SetActive(useSearch);
		}

		ResetGrid();
	}

	private void ResetGrid()
	{
		_grid.repositionNow = true;
		// Deferring ResetPosition with Invoke instead of calling it now lets the grid apply
		// repositionNow before the scroll view resets.
		_scrollView.Invoke("ResetPosition", 0.001f);
	}

	#endregion

	#region Input and state
	public void OnSelectAllButtonRelease()
	{
		// Anything less than everything selected makes the button select all, e.g. 3 of 5 selected
		// selects all five, while 5 of 5 deselects all.
		bool selectAll = (_selectedFriendIDs.Count < _rows.Count);

		for (int i = 0, rowCount = _rows.Count; i < rowCount; ++i)
		{
			_rows[i].SetSelected(selectAll);

			if (selectAll)
			{
				_selectedFriendIDs.Add(_rows[i].friendID);
			}
			else
			{
				_selectedFriendIDs.Remove(_rows[i].friendID);
			}
		}

		MetricsManager.SendPELBERIXCustomEvents(
											telemetryGroup, 
											telemetryLocation, 
											(selectAll ? "SELECT_ALL" : "DESELECT_ALL"),
											string.Empty, 
											_telemetryRequestTypeName, 
											string.Empty, 
											string.Empty, 
											false);

		UpdateButtons();
	}

	public void OnRowSelectChange(FriendSelectorRow row, bool selected)
	{
		if (selected)
		{
			_selectedFriendIDs.Add(row.friendID);
		}
		else
		{
			_selectedFriendIDs.Remove(row.friendID);
		}

		UpdateButtons();
	}

	private void UpdateButtons()
	{
		// Send stays enabled while at least one friend is selected.
		sendButton.isEnabled = (_selectedFriendIDs.Count > 0);

		bool selectAll = (_selectedFriendIDs.Count < _rows.Count);
		selectAllButtonText.text = selectAll ? _localizedSelectAllText : _localizedDeselectAllText;
	}

	// Finish
	public void OnSendButtonRelease()
	{
		if (OnFriendsSelected != null)
		{
			List<string> friendIDs = new List<string>();
			// Walks the rows rather than the set so the IDs come out in the original list order.
			for (int i = 0, rowCount = _rows.Count; i < rowCount; ++i)
			{
				if (_selectedFriendIDs.Contains(_rows[i].friendID))
				{
					friendIDs.Add(_rows[i].friendID);
				}
			}

			Debug.Log("Selected " + friendIDs.Count + " friends");
			OnFriendsSelected(friendIDs);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public void ShowSendingState()
	{
		// Leaves only the status text visible; the confirm button is still hidden from ShowFriends
		// until ShowResultState shows it.
		statusText.gameObject.SetActive(true);
		statusText.text = SharedManagers.localizationManager.GetLocalizedString("HelpAFriendSending");

		closeButton.gameObject.SetActive(false);
		sendButton.gameObject.SetActive(false);
		selectAllButton.gameObject.SetActive(false);
		listContainer.gameObject.SetActive(false);
	}

	public void ShowResultState(string resultText)
	{
		statusText.text = SharedManagers.localizationManager.GetLocalizedString(resultText);
		confirmButton.gameObject.SetActive(true);
	}

	public void OnConfirmButtonRelease()
	{
		Destroy(gameObject);
	}

	public void OnCloseButtonRelease()
	{
		MetricsManager.SendPELBERIXCustomEvents(
											telemetryGroup,
											telemetryLocation,
											"MFS_CANCEL",
											string.Empty,
											_telemetryRequestTypeName,
											string.Empty,
											string.Empty,
											false);

		Destroy(gameObject);
	}
	#endregion

	#region Search
	public void OnSearchTextChanged()
	{
		string searchString = searchInput.value;
		FilterByName(searchString);
	}
	
	private void FilterByName(string searchString)
	{
		// Matching is a lowercase substring test against each row's lowercase name, so an empty
		// search shows every row, since IndexOf of an empty string returns 0.
		searchString = searchString.ToLower();
		
		for (int i = 0, count = _rows.Count; i < count; i++)
		{
			string name = _rows[i].lowercaseFriendName;
			_rows[i].gameObject.SetActive(name.IndexOf(searchString) >= 0);
		}

		ResetGrid();
	}
	#endregion
}
