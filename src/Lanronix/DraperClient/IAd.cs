/*
 * A loaded ad; Draper shows it only while IsLoaded holds.
 */
namespace Lanronix.DraperClient
{
	public interface IAd
	{
		void Show(ShowCompletedDelegate ShowCompleted);

		bool IsLoaded { get; }
	}
}
