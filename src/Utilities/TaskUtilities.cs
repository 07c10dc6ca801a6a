using System;
using System.Threading;
using System.Threading.Tasks;

namespace TelveLin.Installer.Utilities
{
	/// <summary>
	/// StartOnThreadPool always runs on the thread pool, even when called from a continuation on
	/// the UI thread. ContinueOnUI continues on the synchronization context of the caller.
	/// </summary>
	public static class TaskUtilities
	{
		public static Task StartOnThreadPool(this TaskFactory factory , Action action)
		{
			return factory.StartNew(action , CancellationToken.None , TaskCreationOptions.None , TaskScheduler.Default);
		}

		public static Task StartOnThreadPool(this TaskFactory factory , Action action , CancellationToken cancellationToken)
		{
			return factory.StartNew(action , cancellationToken , TaskCreationOptions.None , TaskScheduler.Default);
		}

		public static Task<T> StartOnThreadPool<T>(this TaskFactory factory , Func<T> function)
		{
			return factory.StartNew(function , CancellationToken.None , TaskCreationOptions.None , TaskScheduler.Default);
		}

		public static Task ContinueOnUI(this Task task , Action<Task> continuation)
		{
			return task.ContinueWith(continuation , TaskScheduler.FromCurrentSynchronizationContext());
		}

		public static Task ContinueOnUI<T>(this Task<T> task , Action<Task<T>> continuation)
		{
			return task.ContinueWith(continuation , TaskScheduler.FromCurrentSynchronizationContext());
		}
	}
}
