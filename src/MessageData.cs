using System;

// A request from a friend (lives or crew), as received from the social network.
public class MessageData {
	public enum RequestType {
		RequestLife,
		GrantLife,
		ReturnLife,
		RequestCrew,
		GrantCrew
	}

	public string messageID;
	public RequestType requestType;
	public string senderName;
	public string senderID;
	public DateTime sentTime;

	public MessageData(string messageID, RequestType requestType, string senderName, string senderID, DateTime sentTime) {
		this.messageID = messageID;
		this.requestType = requestType;
		this.senderName = senderName;
		this.senderID = senderID;
		this.sentTime = sentTime;
	}
}
