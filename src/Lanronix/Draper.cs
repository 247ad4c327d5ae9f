using System;
using System.Collections;
using System.Collections.Generic;
using Lanronix.DraperClient;
using Lanronix.Utilities;

namespace Lanronix
{
	/// <summary>
	/// Promotional ads. Configure names the ad server and the product; Base.Load asks the server for
	/// an ad for a placement and reports whether one is ready to show; Base.Show shows it and reports
	/// when it closes and whether it was clicked. The server's answer is {"ad": null} when there is
	/// nothing to show, or {"ad": {"type": ..., "viewTrackUrl": ..., "clickTrackUrl": ..., ...}},
	/// which the provider of that type turns into an ad.
	/// </summary>
	public class Draper
	{
		public static readonly Draper Base = new Draper(new StringPosterHttp(), NullAdProvider.Instance);

		/// <summary>
		/// Set while an ad shows when the player presses the device's back button; the ad closes on it.
		/// </summary>
		public bool backButtonPressed;

		private IHttp http;
		private Dictionary<string, IAdProvider> providers = new Dictionary<string, IAdProvider>();
		private IAd loadedAd;
		private string serverUrl, protocol, productID, platform, locale;

		internal Draper(IHttp Http, params IAdProvider[] Providers)
		{
			http = Http;
			foreach (IAdProvider provider in Providers)
			{
				providers[provider.AdType] = provider;
			}
		}

		/// <summary>
		/// ServerHost may leave out the scheme; https is then used. Protocol is the game's own URL
		/// scheme, which ads link back to.
		/// </summary>
		public static void Configure(string Protocol, string ServerHost, string ProductID, string Platform, string Locale)
		{
			Base.protocol = Protocol;
			Base.serverUrl = (ServerHost.Contains("://") ? ServerHost : "https://" + ServerHost).TrimEnd('/');
			Base.productID = ProductID;
			Base.platform = Platform;
			Base.locale = Locale;
		}

		public void Load(string PlacementName, Dictionary<string, string> Parameters, Action<bool> LoadCompleted)
		{
			loadedAd = null;
			Hashtable request = new Hashtable();
			request["product"] = productID;
			request["platform"] = platform;
			request["locale"] = locale;
			request["protocol"] = protocol;
			request["parameters"] = Parameters;

			http.Post(serverUrl + "/placements/" + PlacementName, MiniJSON.Json.Serialize(request), delegate(int status, string body)
			{
				Dictionary<string, object> response = status == 200 ? MiniJSON.Json.Deserialize(body) as Dictionary<string, object> : null;
				Dictionary<string, object> ad = response != null && response.ContainsKey("ad") ? response["ad"] as Dictionary<string, object> : null;
				IAdProvider provider = null;
				if (ad == null || !ad.ContainsKey("type") || !providers.TryGetValue(ad["type"].ToString(), out provider))
				{
					LoadCompleted(false);
					return;
				}

				provider.CreateAd(new Hashtable(ad), delegate(IAd created)
				{
					if (ad.ContainsKey("viewTrackUrl") && ad.ContainsKey("clickTrackUrl"))
					{
						created = new TrackAd(created, http, ad["viewTrackUrl"].ToString(), ad["clickTrackUrl"].ToString());
					}
					loadedAd = created;
					LoadCompleted(created.IsLoaded);
				});
			});
		}

		/// <summary>
		/// Without a loaded ad, ShowCompleted gets false at once.
		/// </summary>
		public void Show(ShowCompletedDelegate ShowCompleted)
		{
			IAd ad = loadedAd;
			loadedAd = null;
			backButtonPressed = false;
			if (ad == null || !ad.IsLoaded)
			{
				ShowCompleted(false);
				return;
			}
			ad.Show(ShowCompleted);
		}
	}
}
