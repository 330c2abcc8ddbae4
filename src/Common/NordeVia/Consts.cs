namespace Common.NordeVia
{
	internal static class Consts
	{
		/// <summary>
		/// The WebView's user agent, set by GvBrowser, so downloads look like the browsing page.
		/// </summary>
		public static string BrowserUserAgent = "Mozilla/5.0 (Linux; Android 9) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/74.0 Mobile Safari/537.36";
		public static string BackendUserAgent = "NordeVia-Android";
	}
}
