/*
 * Formats byte counts and byte rates as short text with Russian unit names, dividing by 1024 per
 * step.
 */
using System.Globalization;

namespace PriroZa.Helpers
{
	/// <summary>
	/// A byte count as short text, e.g. 1536 gives "1.5 КБ".
	/// </summary>
	class FileSizeString
	{
		static readonly string[] Units = { "Б", "КБ", "МБ", "ГБ", "ТБ" };
		long bytes;

		public FileSizeString(long bytes)
		{
			this.bytes = bytes;
		}

		public string ShortWithUnits
		{
			get
			{
				double value = bytes;
				int unit = 0;
				// E.g. 5,242,880 divides twice to 5 МБ; values past ТБ stay in ТБ.
				while (value >= 1024 && unit < Units.Length - 1)
				{
					value /= 1024;
					unit++;
				}
				// At most one decimal, with a dot in any culture.
				return value.ToString("0.#", CultureInfo.InvariantCulture) + " " + Units[unit];
			}
		}
	}

	class DownloadSpeedString
	{
		long bytesPerSecond;

		public DownloadSpeedString(long bytesPerSecond)
		{
			this.bytesPerSecond = bytesPerSecond;
		}

		public string ShortWithUnits => new FileSizeString(bytesPerSecond).ShortWithUnits + "/с";
	}
}
