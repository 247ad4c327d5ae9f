/*
 * Called when an ad closes, or with false when none showed.
 */
namespace Lanronix.DraperClient
{
	public delegate void ShowCompletedDelegate(bool WasClicked);
}
