/*
 * Tracks download speed in bytes per second from a running byte total: each time the total is set,
 * the bytes added since the previous set are divided by the seconds between the two sets, and the
 * highest such value is kept, rounded up, as MaxSpeed.
 */
using System;

namespace Common.Remote
{
	internal class DownloadSpeedometer
	{
		DateTime lastDownloadedBytesUpdate = DateTime.Now;
		long downloadedBytes = 0;
		double lastInstantSpeed = 0;

		public long MaxSpeed { get; private set; } = 0;

		private DateTime startTime = DateTime.Now;

		public long AvarageSpeed
		{
			get
			{
				return (long)Math.Floor(DownloadedBytes / (DateTime.Now - startTime).TotalSeconds);
			}
		}

		public long ElapsedSeconds
		{
			get
			{
				return (long)Math.Floor((DateTime.Now - startTime).TotalSeconds);
			}
		}

		public long ElapsedMilliseconds
		{
			get
			{
				return (long)Math.Floor((DateTime.Now - startTime).TotalMilliseconds);
			}
		}

		public long DownloadedBytes
		{
			get
			{
				return downloadedBytes;
			}
			set
			{
				var loadedChunk = value - downloadedBytes;
				var loadChunkTime = (DateTime.Now - lastDownloadedBytesUpdate).TotalMilliseconds / 1000;
				// For example, 20000 new bytes set 0.5 s after the previous update give 40000
				// bytes/s.
				var instantSpeed = loadedChunk / loadChunkTime;
				if (MaxSpeed < instantSpeed)
				{
					MaxSpeed = (long)Math.Ceiling(instantSpeed);
				}
				lastDownloadedBytesUpdate = DateTime.Now;
				lastInstantSpeed = instantSpeed;
				downloadedBytes = value;
			}
		}

		public void AddBytes(long bcount)
		{
			DownloadedBytes += bcount;
		}
	}
}
