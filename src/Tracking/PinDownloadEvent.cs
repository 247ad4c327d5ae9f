/*
 * Describes a "download" analytics event. The constructor records item id, item type, platform and
 * status as required string parameters. The setters add an optional duration, progress percent and
 * download id. The nested structs group the string values meant for the type, platform, status and
 * status-code fields, so callers pass these constants rather than literals.
 */
namespace Tracking
{	
	class PinDownloadEvent : PinEvent
	{
		public struct ItemType
		{
			public const string OFFER_ID = "offer_id";
			public const string PROJECTID = "projectid";
			public const string SELLID = "sellid";
		};
		
		public struct ItemPlatform
		{
			public const string PC = "pc";
			public const string MAC = "mac";
			public const string WEB = "web";
		};
		
		public struct Status
		{
			public const string START = "start";
			public const string FINISH = "finish";
			public const string ERROR_STATUS = "error";
			public const string PAUSE = "pause";
			public const string CANCEL = "cancel";
		};
		
		public struct StatusCode
		{
			public const string AUTOMATIC = "automatic";
			public const string MANUAL = "manual";
			public const string NETWORK = "network";
			public const string LOGOUT = "logout";
			public const string EXIT = "exit";
		};
		
		
		/// <summary>
		/// Required parameters are added here so that every instance carries them, whichever
		/// optional setters are called later.
		/// </summary>
		private PinDownloadEvent(	string itemId, 
									string itemType, 
									string itemPlatform, 
									string status) : base("download")
		{
			addRequiredParameterAsString("item_id", itemId);
			addRequiredParameterAsString("item_type", itemType);
			addRequiredParameterAsString("item_platform", itemPlatform);
			addRequiredParameterAsString("status", status);
		}
		
		public void setDuration(uint duration)
		{
			addParameterAsUInt("dur", duration);
		}
		
		public void setPercent(float percent)
		{
			addParameterAsFloat("percent", percent);
		}
		
		public void setDownloadId(long downloadId)
		{
			addParameterAsLong("download_id", downloadId);
		}
	}
}
