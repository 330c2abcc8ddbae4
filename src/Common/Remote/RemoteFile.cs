/*
 * Downloads a URL, or the range of bytesCount bytes from startByte, into a local file, resuming
 * from the file's current length with an HTTP Range request. DownloadAsync first gets the total
 * size from RemoteFileSize, then makes up to ten attempts; each attempt appends what it reads,
 * reports progress and polls the stop callback after every chunk. A written chunk resets the
 * attempt count, so the ten limits only attempts in a row that make no progress. Download blocks
 * on DownloadAsync and hands back its message through trace.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Common.Remote
{
	internal class RemoteFile
	{
		class LowSpeedException : Exception
		{
			public LowSpeedException() : base()
			{
			}
		}

		public string LocalPath
		{
			get
			{
				return path;
			}
		}
		string url = "";
		string path = "";
		long startByte = 0;
		long bytesCount = 0;
		string userAgent = "";
		Action<long, long> progressAction = (long cur, long total) => { };
		Func<bool> stopCheckAction = () => { return false; };

		public RemoteFile(string userAgent, string url, string path, Action<long, long> progressAction, Func<bool> stopCheckAction, long startByte = 0, long bytesCount = 0)
		{
			this.url = url;
			this.path = path;
			this.userAgent = userAgent;
			this.progressAction = progressAction;
			this.stopCheckAction = stopCheckAction;
			this.startByte = startByte;
			this.bytesCount = bytesCount;
		}

		public bool Download(ref string trace)
		{
			var task = DownloadAsync();
			task.Wait();
			trace = task.Result.Item2;
			return task.Result.Item1;
		}

		public async Task<Tuple<bool, string>> DownloadAsync()
		{
			int iByteSize;

			long totalSize = await new RemoteFileSize(url, userAgent).GetSizeAsync();
			if (totalSize < 1) return new Tuple<bool, string>(false, "failed to get file size");
			if (bytesCount > 0)
            {
				// Example: with 1000 bytes remote, startByte 200 and bytesCount 900 need byte
				// 1100, so the range is refused; bytesCount 0 targets the whole file.
				if (totalSize < startByte + bytesCount) return new Tuple<bool, string>(false, "false file range");
				totalSize = bytesCount;
			}

			var errMsg = "";
			var tryNum = 0;
			var ok = false;
			var needStop = false;
			while (tryNum++ < 10 && !ok && !needStop)
			{

				long iBufferSize = 1024 * 10;
				// The buffer is 10,240,000 bytes; one read may return fewer.
				iBufferSize *= 1000;
				long iExistLen = 0;
				try
				{
					if (File.Exists(path))
					{
						FileInfo fileInfo = new FileInfo(path);
						iExistLen = fileInfo.Length;
						progressAction(iExistLen, totalSize);
						// A file already holding every expected byte counts as done without any
						// request.
						if (iExistLen == totalSize)
						{
							return new Tuple<bool, string>(true, "");
						}
					}
					var fileOpenMode = iExistLen > 0 ? FileMode.Append : FileMode.Create;
					using (FileStream saveFileStream = new FileStream(path, fileOpenMode, FileAccess.Write, FileShare.ReadWrite))
					{
						var req = new WebRequestBuilder()
                            .AddUrl(url).AddMethod("GET")
                            .UseCache(false)
                            .AddUserAgent(userAgent)
                            .AddRange(startByte + iExistLen).Build();

						Console.WriteLine("Going to start...");
						using (var resp = await req.GetResponseAsync())
						{
							Console.WriteLine("Started!!!!!!");
							Stream smRespStream = resp.GetResponseStream();
							var downBuffer = new byte[iBufferSize];
							needStop = stopCheckAction();
							var speedometer = new DownloadSpeedometer();
							var lastMaxSpeed = 0L;
							while (iExistLen < totalSize && // остались данные для загрузки
									(iByteSize = await smRespStream.ReadAsync(downBuffer, 0, downBuffer.Length)) > 0 && // загрузили данные
									!needStop) // не просят остановиться
							{

								// Trims the last chunk so the file never grows past the expected
								// length.
								if ((iExistLen + iByteSize) > totalSize)
								{
									iByteSize = (int)(totalSize - iExistLen);
								}

								/// speed monitor
								await saveFileStream.WriteAsync(downBuffer, 0, iByteSize);
								iExistLen += iByteSize;
								progressAction(iExistLen, totalSize);
								tryNum = 0;
								needStop = stopCheckAction();
								speedometer.AddBytes(iByteSize);
								// After 700 ms, a peak above 1.5 times the average that did not
								// rise on this chunk counts as a slowdown, and the connection is
								// dropped and reopened.
								if (speedometer.ElapsedMilliseconds > 700 &&
									speedometer.MaxSpeed > 1.5 * speedometer.AvarageSpeed &&
									speedometer.MaxSpeed == lastMaxSpeed)
								{
									Console.WriteLine(String.Format("Speed: max = {0}, avg = {1}", speedometer.MaxSpeed, speedometer.AvarageSpeed));
									throw new LowSpeedException();
								}
								lastMaxSpeed = speedometer.MaxSpeed;
							}
						}
					}
					// Success needs every expected byte; a stream that ended early is resumed on the
					// next pass.
					ok = !needStop && iExistLen >= totalSize;
				}
				catch(LowSpeedException)
				{
					// A slowdown restart does not use up an attempt.
					--tryNum;
				}
				catch (Exception ex)
				{
					// 416 is HTTP Range Not Satisfiable; its message is not kept as the returned
					// error.
					if (!ex.Message.Contains("(416)"))
					{
						errMsg = ex.Message;
					}
					Console.WriteLine("RemoteFile: " + ex.Message);
				}
			}
			return new Tuple<bool, string>(ok, errMsg);
		}


	}
}
