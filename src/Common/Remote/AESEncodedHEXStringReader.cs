/*
 * Wraps another string reader and passes each text it returns, with the key given at construction,
 * to AESEncodedHEXString.FromHEX, returning the DecodedValue.
 */
using System.Threading.Tasks;
using Common.Encoding;

namespace Common.Remote
{
	internal class AESEncodedHEXStringReader : IRemoteStringReader
	{
		IRemoteStringReader reader;
		string key;
		public AESEncodedHEXStringReader(IRemoteStringReader reader, string key)
		{
			this.reader = reader;
			this.key = key;
		}

		public async Task<string> ReadAsync()
		{
			var res = await reader.ReadAsync();
			var decrypted = AESEncodedHEXString.FromHEX(res, key).DecodedValue;
			return decrypted;
		}
	}
}
