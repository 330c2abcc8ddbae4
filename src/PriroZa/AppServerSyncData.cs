using System.Collections.Generic;

namespace PriroZa
{
	/// <summary>
	/// What the app's server tells the app at start.
	/// </summary>
	class AppServerSyncData
	{
		public NewVersionData NewVersion { get; set; }

		public class NewVersionData
		{
			public int VersionCode { get; set; }
			public string VersionText { get; set; }
			public string Description { get; set; }
			public List<string> WhatsNew { get; set; }
			/// <summary>
			/// An .apk link is downloaded and installed; any other link is opened in the browser.
			/// </summary>
			public string Link { get; set; }
		}
	}
}
