using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageCenterDialog : MonoBehaviour {

	public GameObject closeButton;
	public GameObject listContainer;
	public UIButton selectAllButton;
	public UIButton acceptButton;
	public UILabel statusText;
	public UILabel selectAllButtonText;
	public UIButton confirmButton;
	public GameObject messageRowPrefab;
    
    
    private const string SelectAllLocID = "HelpAFriendButtonSelectAll";
    private const string DeselectAllLocID = "HelpAFriendButtonDeselectAll";
    
	private UIGrid _grid;
	private UIScrollView _scrollView;
	private List<MessageCenterRow> _rows;
	private HashSet<MessageData> _selectedMessages;
    private string _localizedSelectAllText;
    private string _localizedDeselectAllText;
	private bool _forceDialogCloseFromResult = false;

    // Telemetry
    [NonSerialized]
    public string telemetryLocation = null;
	
    public event Action OnDialogClose;
	
	// Use this for initialization
	void Start ()
    {
		_grid = listContainer.GetComponent<UIGrid>();
		_scrollView = listContainer.GetComponent<UIScrollView>();
		_rows = new List<MessageCenterRow>();
		_selectedMessages = new HashSet<MessageData>();
        statusText.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        _localizedSelectAllText = LocalizationManager.GetInstance().GetLocalizedString(SelectAllLocID);
        _localizedDeselectAllText = LocalizationManager.GetInstance().GetLocalizedString(DeselectAllLocID);
    }

    private void ShowMessagesState()
    {
        statusText.gameObject.SetActive(false);
        confirmButton.gameObject.SetActive(false);
        closeButton.gameObject.SetActive(true);
        acceptButton.gameObject.SetActive(true);
        selectAllButton.gameObject.SetActive(true);
        listContainer.gameObject.SetActive(true);
        
        List<MessageData> filteredMessages = MessageManager.instance.GetFilteredMessages();
        if (filteredMessages == null)
        {
            PDebug.LogWarning("Trying to show message center dialog before messages are retrieved.");
            _forceDialogCloseFromResult = true;
            ShowResultState("MessageCenterHitLimit");
            return;
        }
        else if (filteredMessages.Count == 0)
        {
            _forceDialogCloseFromResult = true;
            ShowResultState("MessageCenterHitLimit");
            return;
        }

        BuildMessageList(filteredMessages);

        UpdateButtons();
		ResetGrid();
    }
	
	private void BuildMessageList(List<MessageData> messages)
	{
		// Create new rows if necessary
		_selectedMessages.Clear();
		int numMessages = messages.Count;
		int numRows = _rows.Count;
		for (int i = 0; i < numMessages; ++i)
		{
			MessageData messageData = messages[i];
			MessageCenterRow row = null;
			if (i >= numRows)
			{
				GameObject rowGameObj = Instantiate(messageRowPrefab) as GameObject;

				rowGameObj.transform.parent = listContainer.transform;
				rowGameObj.transform.localScale = listContainer.transform.localScale;
				rowGameObj.transform.position = Vector3.zero;
				
				rowGameObj.SetActive(true);
				
				row = rowGameObj.GetComponent<MessageCenterRow>();
				
				_rows.Add(row);
			}
			else
			{
				row = _rows[i];
			}

			row.SetMessageData(messageData, this);
            row.SetSelected(false);
		}

        //remove extra rows
        if (numRows > numMessages) {
            List<MessageCenterRow> removalRows = _rows.GetRange(numMessages, numRows - numMessages);
            _rows = _rows.GetRange(0, numMessages);
            
            int numRemovalRows = numRows - numMessages;

            for (int i = 0; i < numRemovalRows; i++) {
                Destroy(removalRows[i].gameObject);
            }
        }
        
	}

    public void OnScaleTweenFinished()
    {
        this.ShowMessagesState();
    }
	
	private void ResetGrid()
	{
		_grid.repositionNow = true;
		
		//Scrollable list can shift invisibly beyond the boundary of the frame under certain conditions
		//Unity and NGUI are not playing together nicely when resetting
		//Delay for an arbitrarily small time in order for everything to receive messages that they are deactivated and then reactivated
		//Then reset the clipping position so that it works properly
		this.InvokeAsync(0.001f, ResetClipping);
	}

		private void ResetClipping()
		{
			//NGUI UIScrollView bug: The clipping region can be dramatically displaced when deactivated and then reactivated
			//Trigger a refresh of the clipping region using the internal scrollview value and restore the center as appropriate
			_scrollView.ResetPosition();
		}

	public void OnRowSelectChange(MessageCenterRow row, bool selected)
	{
		if (selected)
		{
			_selectedMessages.Add(row.messageData);
		}
		else
		{
			_selectedMessages.Remove(row.messageData);
		}

        UpdateButtons();
	}
    
    private void UpdateButtons() {
        acceptButton.isEnabled = _selectedMessages.Count > 0;
        
        bool canSelectAll = _selectedMessages.Count < _rows.Count;
        selectAllButtonText.text = (canSelectAll) ? _localizedSelectAllText : _localizedDeselectAllText;
    }
	
	public void OnAcceptButtonRelease()
	{
		int numRows = _rows.Count;
		List<MessageData> messagesToDelete = new List<MessageData>();

		for (int i = 0; i < numRows; ++i)
		{
			if (_selectedMessages.Contains(_rows[i].messageData))
			{
				messagesToDelete.Add(_rows[i].messageData);
			}
		}
		
		//if this returns false it's because we didn't connect
		if (MessageManager.instance.BulkAcceptMessages(messagesToDelete))
		{
			ShowSendingState();
		}
        else if (MessageManager.instance.GetIncomingMessageCount() > 0)
        {
            this.ShowMessagesState();
        }
        else
		{
			DoDialogClose();
		}
	}
	
	public void OnSelectAllButtonRelease()
	{
		//if we can select, then add all to the selected and set all rows to checked
		//if we can't select, then remove all from the set and uncheck rows
        //always update buttons at the end to fix title change
		bool canSelect = _selectedMessages.Count < _rows.Count;
		
		int numRows = _rows.Count;
		for (int i = 0; i < numRows; ++i)
		{
			_rows[i].SetSelected(canSelect);
			
			if (canSelect)
			{
				_selectedMessages.Add(_rows[i].messageData);
			}
			else
			{
				_selectedMessages.Remove(_rows[i].messageData);
			}
		}
		
		UpdateButtons();
	}
	
	public void OnCloseButtonRelease()
	{
		DoDialogClose();
	}
	
    public void OnConfirmButtonRelease()
	{
        if (_forceDialogCloseFromResult == false && MessageManager.instance.GetIncomingMessageCount() > 0)
        {
            this.ShowMessagesState();
        }
        else
        {
            DoDialogClose();
        }
	}
    
    private void DoDialogClose()
	{
		if(OnDialogClose != null)
		{
			OnDialogClose();
		}
		Destroy(gameObject);
	}
	
	public void ShowSendingState()
	{
        statusText.gameObject.SetActive(true);
        statusText.text = SharedManagers.localizationManager.GetLocalizedString("HelpAFriendSending");
        closeButton.gameObject.SetActive(false);
        acceptButton.gameObject.SetActive(false);
        selectAllButton.gameObject.SetActive(false);
		listContainer.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(false);
    }
	
	public void ShowResultState(string resultText)
	{
        statusText.gameObject.SetActive(true);
        statusText.text = SharedManagers.localizationManager.GetLocalizedString(resultText);
        closeButton.gameObject.SetActive(true);
        acceptButton.gameObject.SetActive(false);
        selectAllButton.gameObject.SetActive(false);
		listContainer.gameObject.SetActive(false);
		confirmButton.gameObject.SetActive(true);
	}
}
