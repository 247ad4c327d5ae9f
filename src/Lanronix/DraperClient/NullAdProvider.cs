/*
 * Supplies a placeholder ad that is never loaded and, when shown, at once reports that it was not
 * clicked.
 */
using System.Collections;

namespace Lanronix.DraperClient
{
	public class NullAdProvider : IAdProvider
	{
		public static NullAdProvider Instance = new NullAdProvider();

		protected NullAdProvider() { }

		public string AdType { get { return "null"; } }

		/// <summary>
		/// The callback runs synchronously, before CreateAd returns, and always receives the single
		/// shared NullAd.
		/// </summary>
		public void CreateAd(Hashtable Payload, System.Action<IAd> CreateAdCallback)
		{
			CreateAdCallback(NullAd.Instance);
		}

		private class NullAd : IAd
		{
			public static NullAdProvider.NullAd Instance = new NullAdProvider.NullAd();

			protected NullAd() { }

			public void Show(ShowCompletedDelegate ShowCompleted)
			{
				ShowCompleted(false);
			}

			public bool IsLoaded { get { return false; } }
		}
	}
}
