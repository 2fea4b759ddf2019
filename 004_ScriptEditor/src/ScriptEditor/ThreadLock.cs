/*
 * Wraps one unnamed Mutex. Lock blocks until acquired and ignores label, and UnLock must run on
 * the thread that acquired it.
 */
using System.Threading;

namespace ScriptEditor
{
	public class ThreadLock
	{
		private Mutex threadMutex = new Mutex();

		public bool Lock( string label )
		{
			bool result = threadMutex.WaitOne();
			return result;
		}

		public void UnLock()
		{
			threadMutex.ReleaseMutex();
		}
	}
}
