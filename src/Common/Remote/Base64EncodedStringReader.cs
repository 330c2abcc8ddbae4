/*
 * Wraps another string reader, turns its Base64 text back into bytes and returns them read as
 * UTF-8; malformed input throws FormatException.
 */
using System;
using System.Threading.Tasks;

namespace Common.Remote
{
	internal class Base64EncodedStringReader : IRemoteStringReader
	{
		public IRemoteStringReader reader;
		public Base64EncodedStringReader(IRemoteStringReader reader)
		{
			this.reader = reader;
		}

		public async Task<string> ReadAsync()
		{
			var encoder = System.Text.Encoding.UTF8;
			var res = await reader.ReadAsync();
			return encoder.GetString(Convert.FromBase64String(res));
		}
	}
}
