using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace TelveLin.Installer.Tests
{
	/// <summary>
	/// Runs posted work one piece at a time on one thread, as the WPF dispatcher does. The
	/// Installer is built and started on it, so its UI work and continuations run there.
	/// </summary>
	public sealed class UIContext : SynchronizationContext, IDisposable
	{
		private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

		public UIContext()
		{
			var thread = new Thread(() =>
			{
				SetSynchronizationContext(this);
				foreach (var action in _work.GetConsumingEnumerable())
				{
					try
					{
						action();
					}
					catch (Exception ex)
					{
						Failures.Enqueue(ex);
					}
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Exceptions thrown by posted work, which the dispatcher would have raised.
		/// </summary>
		public ConcurrentQueue<Exception> Failures { get; } = new ConcurrentQueue<Exception>();

		public override void Post(SendOrPostCallback callback, object state)
		{
			_work.Add(() => callback(state));
		}

		public override void Send(SendOrPostCallback callback, object state)
		{
			Invoke(() => callback(state));
		}

		public void Invoke(Action action)
		{
			Invoke(() => { action(); return true; });
		}

		public T Invoke<T>(Func<T> function)
		{
			var result = new TaskCompletionSource<T>();
			_work.Add(() =>
			{
				try
				{
					result.SetResult(function());
				}
				catch (Exception ex)
				{
					result.SetException(ex);
				}
			});
			return result.Task.GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			_work.CompleteAdding();
		}
	}
}
