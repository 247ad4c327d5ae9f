using System.Collections;

namespace Lanronix.DraperClient
{
	/// <summary>
	/// Makes the ads of one type (AdType) from the payload the ad server sends.
	/// </summary>
	public interface IAdProvider
	{
		string AdType { get; }

		void CreateAd(Hashtable Payload, System.Action<IAd> CreateAdCallback);
	}
}
