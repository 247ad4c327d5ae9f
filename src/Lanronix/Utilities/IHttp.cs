namespace Lanronix.Utilities
{
	/// <summary>
	/// Posts a body to a URL; the callback gets the HTTP status (0 when no answer came) and the
	/// response body.
	/// </summary>
	public interface IHttp
	{
		void Post(string Url, string Body, System.Action<int, string> Callback);
	}
}
