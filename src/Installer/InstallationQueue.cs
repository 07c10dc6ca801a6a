using TelveLin.Installer.Utilities;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace TelveLin.Installer.Installer
{
	/// <summary>
	/// Provides a queue with installation packages that should be either downloaded or unzipped.
	/// </summary>
	public abstract class InstallationQueue
	{
		/// <summary>
		/// This is the minimum gap between Progress events, so the 1 MB read loop does not flood
		/// listeners.
		/// </summary>
		private static readonly long PROGRESS_INTERVAL_MS = 250;

		private BlockingCollection<InstallationPackage> _packages = new BlockingCollection<InstallationPackage>();
		private Stopwatch _stopwatch = new Stopwatch();
		private long _timeAtLastProgressUpdate;

		public InstallationQueue(string installationPath, CancellationToken cancellationToken)
		{
			InstallationPath = installationPath;

			_stopwatch.Start();
			// Because the baseline is taken at construction, the first Progress event can fire
			// only 250 ms after the queue is created.
			_timeAtLastProgressUpdate = _stopwatch.ElapsedMilliseconds;

			// Fire up a thread that's dequeues packages and sends them to the installation method
			Task = Task.Factory.StartOnThreadPool(() =>
			{
				// Packages are processed one at a time on this thread, in the order they were
				// enqueued.
				while (true)
				{
					InstallationPackage package = null;
					try
					{
						package = _packages.Take(cancellationToken);
					}
					catch (InvalidOperationException) // purposefully stopped
					{
						// Take throws this once Finish was called and the queue is empty, which
						// ends the loop normally. Cancellation throws OperationCanceledException
						// instead, which is not caught here.
						break;
					}

					try
					{
						if (PackageStarting != null)
							PackageStarting(this, new InstallationPackageEventArgs(package));

						// Process it synchronously on this thread
						ProcessPackage(package, cancellationToken);

						if (PackageComplete != null)
							PackageComplete(this, new InstallationPackageEventArgs(package));
					}
					catch (OperationCanceledException)
					{
						// Cancellation escapes the loop and ends the task as cancelled, instead of
						// being recorded as a package failure.
						throw;
					}
					catch (Exception ex)
					{
						package.Error = ex;
						if (PackageFailed != null)
							PackageFailed(this, new InstallationPackageEventArgs(package));
					}
				}
			}, cancellationToken);
			Task.ContinueWith((t) =>
			{
				// Stops the stopwatch on complete (e.g. after a sequence of progress reports for the last items)
				_stopwatch.Stop();
			});
		}

		protected abstract void ProcessPackage(InstallationPackage package, CancellationToken cancellationToken);

		public event EventHandler<InstallationPackageEventArgs> PackageStarting;
		public event EventHandler<InstallationPackageEventArgs> PackageComplete;
		public event EventHandler<InstallationPackageEventArgs> PackageFailed;
		public event EventHandler<InstallationPackageEventArgs> Progress;

		public void Enqueue(InstallationPackage package)
		{
			_packages.Add(package);
		}

		/// <summary>
		/// Signals that no more packages will be enqueued
		/// </summary>
		public void Finish()
		{
			_packages.CompleteAdding();
		}

		public string InstallationPath { get; private set; }

		public Task Task { get; private set; }

		protected void RaiseProgress(InstallationPackage package)
		{
			long elapsedMilliseconds = _stopwatch.ElapsedMilliseconds;
			if (elapsedMilliseconds - _timeAtLastProgressUpdate >= PROGRESS_INTERVAL_MS)
			{
				if (Progress != null)
					Progress(this, new InstallationPackageEventArgs(package));

				// The timer is reset only when an event is due, so the window counts from the last
				// raised event.
				_timeAtLastProgressUpdate = elapsedMilliseconds;
			}
		}
	}
}
