/*
 * Stores a bool as 0 or 1 in an int that is read and changed only through Interlocked, so threads
 * see each other's writes.
 */
using System.Threading;

namespace Common
{
	internal class ThreadSafeBoolValue
	{
		private int _threadSafeBoolBackValue = 0;

		public bool Value
		{
			get => Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 1, 1) == 1;
			set
			{
				if (value)
				{
					Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 1, 0);
				}
				else
				{
					Interlocked.CompareExchange(ref _threadSafeBoolBackValue, 0, 1);
				}
			}
		}
	}
}
