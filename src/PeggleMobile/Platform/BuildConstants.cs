/*
 * Build-time constants; BundleVersion feeds the native full-version lookup in AndroidPlatform.
 */
namespace PeggleMobile.Platform
{
    public class BuildConstants {
		public const string BundleVersion = "2.20.1539010601";
		public const string ServerEnvironment = "live";
	}
}
