using System.Net;
using System.Net.Cache;

namespace Common.Remote
{
	/// <summary>
	/// Builds an HttpWebRequest step by step; Build gives the request with every value set.
	/// </summary>
	internal class WebRequestBuilder
	{
		string url = "";
		string method = "GET";
		string userAgent = "";
		bool useCache = true;
		long rangeFrom = -1;

		public WebRequestBuilder AddUrl(string url)
		{
			this.url = url;
			return this;
		}

		public WebRequestBuilder AddMethod(string method)
		{
			this.method = method;
			return this;
		}

		public WebRequestBuilder UseCache(bool useCache)
		{
			this.useCache = useCache;
			return this;
		}

		public WebRequestBuilder AddUserAgent(string userAgent)
		{
			this.userAgent = userAgent;
			return this;
		}

		/// <summary>
		/// Asks for the bytes from rangeFrom to the end; 0 asks for no range.
		/// </summary>
		public WebRequestBuilder AddRange(long rangeFrom)
		{
			this.rangeFrom = rangeFrom;
			return this;
		}

		public WebRequest Build()
		{
			var req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = method;
			if (!string.IsNullOrEmpty(userAgent))
			{
				req.UserAgent = userAgent;
			}
			req.CachePolicy = new RequestCachePolicy(useCache ? RequestCacheLevel.Default : RequestCacheLevel.NoCacheNoStore);
			if (rangeFrom > 0)
			{
				req.AddRange(rangeFrom);
			}
			return req;
		}
	}
}
