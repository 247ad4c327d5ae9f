using System;
using System.Text.RegularExpressions;

namespace Lanronix.Utilities
{
	/// <summary>
	/// IHttp over the game's string poster. A reply counts as status 200; an error gives the status
	/// its text starts with ("404 Not Found"), or 0.
	/// </summary>
	internal class StringPosterHttp : IHttp
	{
		public void Post(string Url, string Body, Action<int, string> Callback)
		{
			Endure.UnityHttpStringPoster.GetInstance().UploadString(Url, Body,
				delegate(string response) { Callback(200, response); },
				delegate(string error)
				{
					Match status = Regex.Match(error ?? string.Empty, @"^\s*(\d{3})\b");
					Callback(status.Success ? int.Parse(status.Groups[1].Value) : 0, error);
				});
		}
	}
}
