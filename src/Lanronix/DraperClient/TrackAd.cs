/*
 * Wraps another ad so that showing it also posts to a view-tracking URL and, on a click, to a
 * click-tracking URL, while passing through the load state and the click result.
 */
using Lanronix.Utilities;

namespace Lanronix.DraperClient
{
	internal class TrackAd : IAd
	{
		private IAd adToWrap;
		private IHttp http;
		private string viewTrackUrl, clickTrackUrl;
		public TrackAd(IAd AdToWrap, IHttp Http, string ViewTrackUrl, string ClickTrackUrl)
		{
			clickTrackUrl = ClickTrackUrl;
			viewTrackUrl = ViewTrackUrl;
			http = Http;
			adToWrap = AdToWrap;
		}

		public void Show(ShowCompletedDelegate ShowCompleted)
		{
			// The view is posted before the wrapped ad is shown, and the HTTP reply is ignored.
			http.Post(viewTrackUrl, " ", delegate(int status, string body) { return; });
			ShowCompletedDelegate wrapCompleted = delegate(bool WasClicked)
			{
				if (WasClicked)
				{
					// The click is posted before the caller's callback runs; without a click only
					// the view is tracked.
					http.Post(clickTrackUrl, " ", delegate(int s, string b) { return; });
				}
				ShowCompleted(WasClicked);
			};
			adToWrap.Show(wrapCompleted);
		}

		public bool IsLoaded
		{
			get { return adToWrap.IsLoaded; }
		}
	}
}
