/*
 * Finds a remote file's size from the Content-Length header of a GET response, trying up to four
 * times with a 500 ms pause after each try that yields no size. A found size is cached in the
 * instance, so later calls return it without a request. GetSizeAsync keeps the last failure in
 * Error; GetSize does the same work blocking and reports through its trace argument.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Remote
{
	public class RemoteFileSize :IRemoteFileSize
	{
		string url = "";
		long size = 0;
		string userAgent = "";

		public string Error { get; private set; } = "";

		public RemoteFileSize(string fileUrl, string userAgent)
		{
			this.url = fileUrl;
			this.userAgent = userAgent;
		}
		

		public async Task<long> GetSizeAsync()
		{
			// Zero means not yet known, so a failed lookup is retried in full on the next call.
			if (size > 0) return size;

			var sleepTime = 500;
			for(var tries = 4; tries > 0 && size == 0; --tries)
			{
				try
				{
					var req = new WebRequestBuilder()
								.AddUrl(url)
								.AddMethod("GET")
								.UseCache(true)
								.AddUserAgent(userAgent)
								.Build();

					using (WebResponse hwRes = await req.GetResponseAsync())
					{
						long fileSize;
						// A missing or non-numeric header leaves size at zero, so the loop tries
						// again.
						if (long.TryParse(hwRes.Headers.Get("Content-Length"), out fileSize))
						{
							size = fileSize;
						}
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("RemoteFileSize: " + ex.Message);
					Error = "RFS->GSA: " + ex.Message;
				}
				if (size == 0) await Task.Delay(sleepTime);
			}
			return size;
		}

		/// <summary>
		/// Blocking twin of GetSizeAsync; trace gets the last error message appended, "GetSize:
		/// Failed" when no size came and no request failed, or else a comma. A cached size returns
		/// before trace is touched.
		/// </summary>
		public long GetSize(ref string trace)
		{
			var traceMsg = ",";
			if (size > 0) return size;

			var sleepTime = 500;
			for (var tries = 4; tries > 0 && size == 0; --tries)
			{
				try
				{
					var req = new WebRequestBuilder()
								.AddUrl(url)
								.AddMethod("GET")
								.UseCache(true)
								.AddUserAgent(userAgent)
								.Build();

					using (WebResponse hwRes = req.GetResponse())
					{
						long fileSize;
						if (long.TryParse(hwRes.Headers.Get("Content-Length"), out fileSize))
						{
							size = fileSize;
						}
					}
				}
				catch (Exception ex)
				{
					traceMsg = "GetSize: " + ex.Message;
					Console.WriteLine("GetSize: " + ex.Message);
				}
				if (size == 0) Thread.Sleep(sleepTime);
			}
			if (size < 1 && traceMsg == ",") traceMsg = "GetSize: Failed";
			trace += traceMsg;
			return size;
		}
	}
}
