/*
 * Reads text from another string reader, keeps it in JsonString, and deserializes it with Json.NET
 * into T.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Common.Remote
{
	internal class JsonObjectRemoteReader<T>
	{
		IRemoteStringReader reader;

		public JsonObjectRemoteReader(IRemoteStringReader reader)
		{
			this.reader = reader;
		}

		public string JsonString {get;internal set;}

		public async Task<T> ReadAsync()
		{
			JsonString = await reader.ReadAsync();

			var obj = JsonConvert.DeserializeObject<T>(JsonString);

			// A null result, as from the JSON text null, throws.
			if (obj == null)
			{
				throw new System.Exception("Failed to deserialize json object");
			}
			return obj;
		}
	}
}
