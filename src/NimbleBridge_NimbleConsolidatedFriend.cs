/// <summary>
/// Plain data record for one friend entry, with ToString printing one labelled field per line.
/// </summary>
public struct NimbleBridge_NimbleConsolidatedFriend
{
	public string displayName;
	public string personaId;
	public string userId;
	public string extRef;
	public string avatarURL;
	public bool shareable;
	public string platform;
	/// <summary>
	/// Output order differs from field order, with shareable printed last after platform; null
	/// strings append as empty text.
	/// </summary>
	public override string ToString()
	{
		var sb = new System.Text.StringBuilder ();
		sb.Append ("displayName: ").Append (displayName);
		sb.Append ("\npersonaId: ").Append (personaId);
		sb.Append ("\nuserId: ").Append (userId);
		sb.Append ("\nextRef: ").Append (extRef);
		sb.Append ("\navatarURL: ").Append (avatarURL);
		sb.Append ("\nplatform: ").Append (platform);
		sb.Append ("\nshareable: ").Append (shareable);
		return sb.ToString ();
	}
	
}
