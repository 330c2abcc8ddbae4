using System;
using System.Net;
using System.Threading.Tasks;

namespace Common.Remote
{
	internal class HttpGetStringReader : IRemoteStringReader
	{
		string url = "";
		string userAgent = "";
		bool useCache = true;
		Func<bool> needStop;
		public HttpGetStringReader(string url, string userAgent, Func<bool> needStop, bool useCache = true)
		{
			this.url = url;
			this.useCache = useCache;
			this.userAgent = userAgent;
			this.needStop = needStop;
		}

		public async Task<string> ReadAsync()
		{
			var req = new WebRequestBuilder().AddUrl(url).AddMethod("GET").UseCache(useCache).AddUserAgent(userAgent).Build();
			WebResponse resp = null;
			try
			{
			    resp = await req.GetResponseAsync();
			}
			catch (Exception ex)
            {
				Console.WriteLine("HttpGetStringReader: ReadAsync: GetResponseAsync: " + ex.Message);
				// Request failures are logged and rethrown wrapped, with a message prefixed by the
				// class name.
				throw new Exception("HttpGetStringReader:" + ex.Message);
            }

			
			using var response = resp;
			using var reader = new System.IO.StreamReader(resp.GetResponseStream());
			string s = "";
			var outString = "";
			// Reads until end of stream or needStop; text read so far is returned when stopped.
			while ((s != null) && (!needStop.Invoke()))
			{
				try
				{
					s = await reader.ReadLineAsync();
				}
				catch (Exception ex)
				{
					// A read error fails the whole read, so that part of a text is never taken
					// for all of it.
					throw new Exception("HttpGetStringReader:" + ex.Message);
				}
				if (s != null)
				{
					// Line breaks are dropped, so lines are joined with nothing between them.
					outString += s;
				}
			}
			return outString;
		}
	}
}
