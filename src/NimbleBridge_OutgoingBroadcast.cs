/// <summary>
/// Mutable value pair of a group id and message text, filled by the constructor.
/// </summary>
public struct NimbleBridge_OutgoingBroadcast
{
  public string groupId;
  public string messageContent;

  public NimbleBridge_OutgoingBroadcast(string groupId, string messageContent)
  {
    this.groupId = groupId;
    this.messageContent = messageContent;
  }
}
