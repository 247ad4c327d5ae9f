using System;

namespace Endure
{
    /// <summary>
    /// Posts a string to an address and hands the response text, or the error text, to a callback.
    /// </summary>
    public interface HttpStringPoster
    {
        void UploadString(string address, string data, Action<string> resultsCallback);

        void UploadString(string address, string data, Action<string> resultsCallback, Action<string> errorCallback);
    }
}
