using System;
using System.Security.Cryptography;

namespace Common.Encoding
{
	/// <summary>
	/// Remote text sent as hex of AES-CBC with PKCS7 padding: the first 16 bytes are the IV, the
	/// rest the cipher text. The key is the UTF-8 bytes of the key string (16, 24 or 32 of them).
	/// </summary>
	internal class AESEncodedHEXString
	{
		public string DecodedValue { get; private set; }

		AESEncodedHEXString(string decodedValue)
		{
			DecodedValue = decodedValue;
		}

		public static AESEncodedHEXString FromHEX(string hex, string key)
		{
			var data = Convert.FromHexString(hex.Trim());
			using (var aes = Aes.Create())
			{
				aes.Key = System.Text.Encoding.UTF8.GetBytes(key);
				var iv = data.AsSpan(0, 16).ToArray();
				var plain = aes.DecryptCbc(data.AsSpan(16), iv, PaddingMode.PKCS7);
				return new AESEncodedHEXString(System.Text.Encoding.UTF8.GetString(plain));
			}
		}
	}
}
