using TelveLin.Installer.Model;
using TelveLin.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;



namespace TelveLin.Installer.Installer
{
    /// <summary>
    /// Manages the installation of the game from the servers.
    /// </summary>
    public class Installer : INotifyPropertyChanged
    {
        private bool _calculating;
        private int _indexOfCurrentlyDownloadingFile;
        private int _totalFileCount;
        private bool _downloadComplete;
        private double _downloadRate;
        private bool _paused;
        private bool _complete;
        private double _downloadProgressPermille;
        private double _totalProgressPermille;
        private bool _running;
        private TimeSpan _timeRemaining;
        private string _errorMessage;
        private bool _linksExpired;
        private string _installationPath;

        /// <summary>
        /// Utility for tracking download rate over a short period.
        /// </summary>
        private HistoryWindow<long> _downloadRateWindow = new HistoryWindow<long>(TimeSpan.FromSeconds(5));

        /// <summary>
        /// Utility for tracking download progress over a rolling window.
        /// </summary>
        private HistoryWindow<long> _etaWindow = new HistoryWindow<long>(TimeSpan.FromMinutes(1));

        /// <summary>
        /// Our main synchronization context in the UI thread.
        /// </summary>
        private SynchronizationContext _syncContext = SynchronizationContext.Current;

        /// <summary>
        /// List of package URLs to download.
        /// </summary>
        private List<string> _urls = new List<string>();

        /// <summary>
        /// CTS given to any running installation task so we can cancel it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Reference to the currently running installation task (if any).
        /// </summary>
        private Task _task;

        /// <summary>
        /// Log to write installation results to.
        /// </summary>
        private InstallLog _log;

        /// <summary>
        /// Action to sync the installation log to disk and the server.
        /// </summary>
        private Action _syncLog;

        /// <summary>
        /// The time since we last updated installation progress on disk and on the server.
        /// </summary>
        private DateTime _lastProgressUpdate = DateTime.MinValue;

        /// <summary>
        /// The serial number associated with the product we're installing.
        /// </summary>
        private string _serialNumber;

        /// <summary>
        /// Creates a new installer.
        /// </summary>
        /// <param name="serialNumber">The serial number of the product.</param>
        /// <param name="installationPath">The directory to install to.</param>
        /// <param name="packageURLs">A list of URLs of packages to download and install.</param>
        /// <param name="log">The installation log instance to write status updates to.</param>
        /// <param name="syncLog">An action to invoke to trigger a sync of the installation log to disk and to the server.</param>
        public Installer(string serialNumber, string installationPath, IEnumerable<string> packageURLs, InstallLog log, Action syncLog)
        {
            this.Calculating = false;
            this.IndexOfCurrentlyDownloadingFile = 0;
            this.TotalFileCount = 0;
            this.DownloadComplete = false;
            this.DownloadRate = 0;
            // The installer starts paused and only leaves that state in Start.
            this.Paused = true;
            this.DownloadProgressPermille = 0;
            this.TotalProgressPermille = 0;
            this.Running = false;
            this.TimeRemaining = TimeSpan.Zero;
            this.ErrorMessage = null;
            this.LinksExpired = false;
            this.Complete = false;

            this.InstallationPath = installationPath;
            _serialNumber = serialNumber;
            _urls.AddRange(packageURLs);
            _log = log;
            // Every call to the log sync is posted to the UI thread. This lets the queue event
            // handlers call it from background threads; the sync runs later, not before the call
            // returns.
            _syncLog = () => { RunOnUI(syncLog); };
            _lastProgressUpdate = DateTime.MinValue;
        }

        /// <summary>
        /// Event that is raised when the installation is completed successfully.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// Starts the installation background task if it is not already running.
        /// </summary>
        public void Start()
        {
            // A second call while a task exists does nothing. The task field is cleared only by
            // Stop or by the completion continuation.
            if (_task != null)
            {
                return;
            }

            // Clears the message left by a previous failed run.
            ErrorMessage = null;
            Calculating = true;
            Paused = false;
            Running = true;

            // Reset the installation progress reported online.
            Task.Factory.StartOnThreadPool(() =>
            {
                ProductDatabase.SetInstallationProgress(_serialNumber, 0);
            });

            // Create InstallationPackage instances for all packages we need to download
            var packages = new List<InstallationPackage>();
            foreach (var url in _urls)
            {
                // The name taken from the URL is also the file name on disk and the entry written
                // to packages.txt.
                packages.Add(new InstallationPackage { Name = HttpDownloader.GetFilenameFromURL(url), URL = url });
            }

            TotalFileCount = packages.Count;

            // Update installation log.
            _log.Info("Starting/restarting installation sequence; {0} package(s) to install", TotalFileCount);
            _syncLog();

            // Start a task to handle the installation.
            _cancellationTokenSource = new CancellationTokenSource();
            // The token is copied into a local because Stop and the continuation set the source
            // field to null while the task may still be using it.
            var cancellationToken = _cancellationTokenSource.Token;
            _task = Task.Factory.StartOnThreadPool(() =>
            {
                // Query the size of all packages we need to download so we can track overall progress more accurately.
                foreach (var package in packages)
                {
                    package.Size = HttpDownloader.GetResourceSize(package.URL, cancellationToken);
                }

                // Ensure the target directory exists
                Directory.CreateDirectory(InstallationPath);

                // Create download and unzip queues.
                var downloadQueue = new DownloadQueue(InstallationPath, cancellationToken);
                var unzipQueue = new UnzipQueue(InstallationPath, cancellationToken);

                // Update UI progress while downloading
                downloadQueue.Progress += (object sender, InstallationPackageEventArgs e) =>
                {
                    // Queue events fire off the UI thread. The update computes its sums here and
                    // posts only the UI changes.
                    UpdateOverallProgress(packages);
                };

                // Update the total progress when unzipping is in progress
                unzipQueue.Progress += (object sender, InstallationPackageEventArgs e) =>
                {
                    UpdateOverallProgress(packages);
                };

                // Update UI progress when packages start downloading.
                downloadQueue.PackageStarting += (object sender, InstallationPackageEventArgs e) =>
                {
                    _log.Info("Downloading package '{0}' from {1}", e.Package.Name, e.Package.URL);
                    _syncLog();

                    // The count rises each time a download starts, so the check in PackageFailed
                    // throws on the third failed attempt. A failed unzip resets this count to
                    // zero, which gives the package three fresh download attempts.
                    e.Package.DownloadAttempts++;

                    RunOnUI(() =>
                    {
                        DownloadProgressPermille = 0;
                        // FindIndex is 0-based, so adding 1 gives the 1-based file number shown to
                        // the user.
                        IndexOfCurrentlyDownloadingFile = packages.FindIndex((p) => { return p == e.Package; }) + 1;
                    });
                };

                // Handle download results
                downloadQueue.PackageComplete += (object sender, InstallationPackageEventArgs e) =>
                {
                    _log.Info("Package {0} downloaded successfully", e.Package.Name);
                    UpdateOverallProgress(packages);
                    RunOnUI(() => { DownloadProgressPermille = 1000; });
                    // Unzipping is queued only after the whole package has arrived.
                    unzipQueue.Enqueue(e.Package);
                };

                downloadQueue.PackageFailed += (object sender, InstallationPackageEventArgs e) =>
                {
                    _log.Error("Failed to download '{0}': {1}", e.Package.Name, e.Package.Error.Message);
                    UpdateOverallProgress(packages);
                    // On the third failure the exception leaves this handler and passes to the
                    // download queue that raised the event.
                    if (e.Package.DownloadAttempts >= 3)
                    {
                        throw new Exception(String.Format("Failed to download '{0}' after 3 attempts: {1}", e.Package.Name, e.Package.Error.Message));
                    }
                    else
                    {
                        // A failed package goes back on the queue behind any packages still
                        // waiting.
                        downloadQueue.Enqueue(e.Package);
                    }
                };

                // Handle unzipping results
                unzipQueue.PackageStarting += (object sender, InstallationPackageEventArgs e) =>
                {
                    _log.Info("Unzipping package '{0}'", e.Package.Name);
                    _syncLog();
                    e.Package.UnzipAttempts++;
                };

                unzipQueue.PackageComplete += (object sender, InstallationPackageEventArgs e) =>
                {
                    _log.Info("Package {0} unzipped successfully", e.Package.Name);

                    // Once we know a package has been fully unzipped, we don't want to unzip it ever again.
                    // To protect against interruption, we first delete the downloaded file,
                    // then append the package name to a list of fully unzipped packages.
                    FileUtilities.TryDeleteFile(Path.Combine(InstallationPath, e.Package.Name));
                    FileUtilities.TryAppendLineToFile(Path.Combine(InstallationPath, "packages.txt"), e.Package.Name);
                    // The list is hidden after every append, so it stays hidden even if the append
                    // created it.
                    FileUtilities.TryHideFile(Path.Combine(InstallationPath, "packages.txt"));
                    
                    UpdateOverallProgress(packages);
                    // Both queues are told to finish only once every package is fully downloaded
                    // and unzipped. A package sent back for re-download keeps them running.
                    if (packages.Find((p) => { return p.BytesDownloaded < p.Size || p.BytesUnzipped < p.Size; }) == null)
                    {
                        downloadQueue.Finish();
                        unzipQueue.Finish();
                    }
                };

                unzipQueue.PackageFailed += (object sender, InstallationPackageEventArgs e) =>
                {
                    _log.Info("Failed to unzip '{0}': {1}", e.Package.Name, e.Package.Error.Message);
                    UpdateOverallProgress(packages);

                    // The download may be corrupted so we delete it and try to re-download
                    // immediately without attempting to unzip it a second time.
                    FileUtilities.TryDeleteFile(Path.Combine(InstallationPath, e.Package.Name));
                    // Zeroing these counts makes the package look not yet downloaded to the
                    // progress sums. The download-rate and ETA windows see the drop in total bytes
                    // and reset.
                    e.Package.DownloadAttempts = 0;
                    e.Package.BytesDownloaded = 0;
                    e.Package.BytesUnzipped = 0;

                    // The downloaded file is already deleted and the counts reset when this
                    // throws.
                    if (e.Package.UnzipAttempts >= 2)
                    {
                        throw new Exception(String.Format("Failed to unzip '{0}' after 2 attempts: {1}", e.Package.Name, e.Package.Error.Message));
                    }
                    else
                    {
                        downloadQueue.Enqueue(e.Package);
                    }
                };

                // Sort packages by size.
                packages.Sort((a, b) => a.Size.CompareTo(b.Size));

                // Examine installation directory to determine which packages are already installed
                // to avoid re-downloading these.
                InstallationExaminer.Examine(this.InstallationPath, packages);

                _log.Info("Initial installation state:");
                foreach (var package in packages)
                {
                    _log.Info("Package '{0}' size {1} downloaded {2} unzipped {3}", package.Name, package.Size, package.BytesDownloaded, package.BytesUnzipped);
                }
                _syncLog();

                // Update display to reflect pre-existing installation
                RunOnUI(() =>
                {
                    Calculating = false;
                    // FindIndex returns -1 when every package is fully downloaded, so the number
                    // becomes 0. That 0 marks the download as complete.
                    IndexOfCurrentlyDownloadingFile = packages.FindIndex((p) => { return p.BytesDownloaded < p.Size; }) + 1;
                    DownloadComplete = IndexOfCurrentlyDownloadingFile == 0;
                    // Math.Max guards against division by zero when there are no packages or every
                    // size is 0. Unlike later updates, this value is the overall download
                    // fraction. For example, 300 MB of 1200 MB gives 250.
                    DownloadProgressPermille = 1000.0 * packages.Sum((p) => p.BytesDownloaded) / Math.Max(1L, packages.Sum((p) => p.Size));
                    TotalProgressPermille = 1000.0 * packages.Sum((p) => p.BytesUnzipped) / Math.Max(1L, packages.Sum((p) => p.Size));
                });

                // If nothing remains to be downloaded or unzipped, we're done
                if (packages.Find((p) => p.BytesDownloaded < p.Size || p.BytesUnzipped < p.Size) == null)
                {
                    // Returning here ends the task normally, so the continuation reports
                    // "installed" and raises Completed. An empty package list also ends here.
                    return;
                }

                // Queue remaining unzipping first, then remaining downloads.
                foreach (var package in packages.Where((p) => p.BytesDownloaded == p.Size && p.BytesUnzipped < p.Size))
                {
                    unzipQueue.Enqueue(package);
                }

                foreach (var package in packages.Where((p) => p.BytesDownloaded < p.Size))
                {
                    downloadQueue.Enqueue(package);
                }

                // Wait until either queue has completed (or failed).
                var queues = new[] { downloadQueue.Task, unzipQueue.Task };
                // WaitAny returns the index of the first queue to end. If Stop cancels the token
                // during the wait, WaitAny throws OperationCanceledException instead.
                var queueIndex = Task.WaitAny(queues, cancellationToken);

                // Cancel the remaining work and observe the result of the finished queue.
                _cancellationTokenSource.Cancel();
                queues[queueIndex].Wait();
            }, cancellationToken);

            // When it completes, update text to let the user know
            _task.ContinueOnUI((t) =>
            {
                // Both flags are reset for every outcome, so the UI shows the installer as stopped
                // whether it was cancelled, finished or failed. A run that Stop ended and Start
                // replaced before this ran leaves them and the new run's task alone.
                bool current = _task == null || _task == t;
                if (current)
                {
                    Paused = true;
                    Running = false;
                }

                switch (t.Status)
                {
                    // Stop cancels the token, and this is the status for a user pause or cancel.
                    case TaskStatus.Canceled:
                        {
                            _log.Info("Installation cancelled/paused by user.");
                            Task.Factory.StartOnThreadPool(() =>
                            {
                                ProductDatabase.SetInstallationStatus(_serialNumber, "canceled");
                            });
                            _syncLog();
                            break;
                        }

                    case TaskStatus.RanToCompletion:
                        {
                            _log.Info("Installation complete.");
                            Task.Factory.StartOnThreadPool(() =>
                            {
                                ProductDatabase.SetInstallationStatus(_serialNumber, "installed");
                            });
                            _syncLog();

                            Complete = true;
                            // Completed is raised on the UI thread and only after a run that
                            // completed normally.
                            if (Completed != null)
                            {
                                Completed(this, EventArgs.Empty);
                            }
                            break;
                        }

                    case TaskStatus.Faulted:
                        {
                            var message = "An error occurred during installation. The product could not be installed. Please check your Internet connection and product serial number and try the installation again later.\n\n";
                            Task.Factory.StartOnThreadPool(() =>
                            {
                                ProductDatabase.SetInstallationStatus(_serialNumber, "failed");
                            });

                            // Flatten unwraps nested AggregateExceptions from the queues.
                            // Returning true for every exception means Handle never rethrows.
                            // Expired links only set LinksExpired and add nothing to the message
                            // text.
                            t.Exception.Flatten().Handle((ex) =>
                            {
                                if (ex is LinkExpiredException)
                                {
                                    LinksExpired = true;
                                    _log.Info("Download links expired");
                                }
                                else
                                {
                                    message += ex.Message + "\n";
                                }
                                return true;
                            });

                            _log.Error(message);
                            _syncLog();

                            ErrorMessage = message;
                            break;
                        }
                }

                // Clearing these lets Start run again after any outcome.
                if (current)
                {
                    _task = null;
                    _cancellationTokenSource = null;
                }
            });
        }

        /// <summary>
        /// Stops the installation background task if it is running.
        /// </summary>
        public void Stop()
        {
            if (_task == null)
            {
                return;
            }

            // This blocks the caller until the task ends. Any exception from Wait is ignored
            // because the continuation already reports the outcome.
            _cancellationTokenSource.Cancel();
            try
            {
                _task.Wait();
            }
            catch (Exception)
            {
            }
            _task = null;
            _cancellationTokenSource = null;
        }

        /// <summary>
        /// Gets whether the installer is currently running and calculating installation status.
        /// </summary>
        public bool Calculating
        {
            get { return _calculating; }
            private set
            {
                if (_calculating == value) return;
                _calculating = value;
                OnPropertyChanged("Calculating");
            }
        }

        /// <summary>
        /// Gets the number of the currently downloading file.
        /// </summary>
        public int IndexOfCurrentlyDownloadingFile
        {
            get { return _indexOfCurrentlyDownloadingFile; }
            private set
            {
                if (_indexOfCurrentlyDownloadingFile == value) return;
                _indexOfCurrentlyDownloadingFile = value;
                OnPropertyChanged("IndexOfCurrentlyDownloadingFile");
            }
        }

        /// <summary>
        /// Returns the total number of files to download.
        /// </summary>
        public int TotalFileCount
        {
            get { return _totalFileCount; }
            private set
            {
                if (_totalFileCount == value) return;
                _totalFileCount = value;
                OnPropertyChanged("TotalFileCount");
            }
        }

        /// <summary>
        /// Gets whether the download is complete and the app is only unzipping.
        /// </summary>
        public bool DownloadComplete
        {
            get { return _downloadComplete; }
            private set
            {
                if (_downloadComplete == value) return;
                _downloadComplete = value;
                OnPropertyChanged("DownloadComplete");
            }
        }

        /// <summary>
        /// Gets the current download rate in bytes per second.
        /// </summary>
        public double DownloadRate
        {
            get { return _downloadRate; }
            private set
            {
                if (_downloadRate == value) return;
                _downloadRate = value;
                OnPropertyChanged("DownloadRate");
            }
        }

        /// <summary>
        /// Gets whether the download is currently paused.
        /// </summary>
        public bool Paused
        {
            get { return _paused; }
            private set
            {
                if (_paused == value) return;
                _paused = value;
                OnPropertyChanged("Paused");
            }
        }

        /// <summary>
        /// Gets whether the installation is complete and all updates have been unzipped.
        /// </summary>
        public bool Complete
        {
            get { return _complete; }
            private set
            {
                if (_complete == value) return;
                _complete = value;
                OnPropertyChanged("Complete");
            }
        }

        /// <summary>
        /// Gets the download progress as a permille value (percent * 10).
        /// </summary>
        public double DownloadProgressPermille
        {
            get { return _downloadProgressPermille; }
            private set
            {
                if (_downloadProgressPermille == value) return;
                _downloadProgressPermille = value;
                OnPropertyChanged("DownloadProgressPermille");
            }
        }

        /// <summary>
        /// Gets the total progress (download + unzip) as a permille value (percent * 10).
        /// </summary>
        public double TotalProgressPermille
        {
            get { return _totalProgressPermille; }
            private set
            {
                if (_totalProgressPermille == value) return;
                _totalProgressPermille = value;
                OnPropertyChanged("TotalProgressPermille");
            }
        }

        /// <summary>
        /// Gets whether the installer is currently running.
        /// </summary>
        public bool Running
        {
            get { return _running; }
            private set
            {
                if (_running == value) return;
                _running = value;
                OnPropertyChanged("Running");
            }
        }

        /// <summary>
        /// Gets the estimated time remaining until the download is complete.
        /// </summary>
        public TimeSpan TimeRemaining
        {
            get { return _timeRemaining; }
            private set
            {
                if (_timeRemaining == value) return;
                _timeRemaining = value;
                OnPropertyChanged("TimeRemaining");
            }
        }

        /// <summary>
        /// Gets the current error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                // Ordinal comparison treats two nulls as equal, so clearing an already-empty
                // message raises no change event.
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Gets whether the installation failed due to expired download links.
        /// </summary>
        public bool LinksExpired
        {
            get { return _linksExpired; }
            private set
            {
                if (_linksExpired == value) return;
                _linksExpired = value;
                OnPropertyChanged("LinksExpired");
            }
        }

        /// <summary>
        /// Gets the path that was configured to install to.
        /// </summary>
        public string InstallationPath
        {
            get { return _installationPath; }
            private set
            {
                if (string.Equals(_installationPath, value, StringComparison.Ordinal)) return;
                _installationPath = value;
                OnPropertyChanged("InstallationPath");
            }
        }

        /// <summary>
        /// Runs the given action on the UI thread.
        /// </summary>
        /// <param name="action">Action to be run.</param>
        private void RunOnUI(Action action)
        {
            // Post is asynchronous, so the action runs after this method returns. The context is
            // captured when the Installer is constructed, so it must be constructed on the UI
            // thread; there SynchronizationContext.Current is not null.
            _syncContext.Post((o) => action(), null);
        }

        /// <summary>
        /// Updates UI progress on overall progress.
        /// </summary>
        /// <param name="packages">List of packages being downloaded.</param>
        private void UpdateOverallProgress(IList<InstallationPackage> packages)
        {
            var downloaded = packages.Sum((p) => p.BytesDownloaded);
            var totalSize = packages.Sum((p) => p.Size);
            var index = IndexOfCurrentlyDownloadingFile;
            // This is the current file's own progress in permille. The file number is 1-based, and
            // 0 means none is current. For example, 30 MB of a 120 MB file gives 250. A zero-size
            // file or no current file gives 0.
            var downloadProgress = index > 0 && packages[index - 1].Size > 0 ? 1000.0 * packages[index - 1].BytesDownloaded / packages[index - 1].Size : 0;
            // This total counts downloaded bytes, not unzipped bytes as at startup. With no bytes
            // to fetch it reports 1000 rather than dividing by zero.
            var totalProgress = totalSize > 0 ? 1000.0 * downloaded / totalSize : 1000;
            RunOnUI(() =>
            {
                var now = DateTime.UtcNow;
                // Progress is sent to the server at most once a minute. The initial MinValue makes
                // the first update go out at once. Permille divided by 10 gives percent.
                if (now.Subtract(_lastProgressUpdate) >= TimeSpan.FromMinutes(1))
                {
                    _lastProgressUpdate = now;
                    Task.Factory.StartOnThreadPool(() =>
                    {
                        ProductDatabase.SetInstallationProgress(_serialNumber, totalProgress / 10.0);
                    });
                }

                // Add sample to rolling window
                if (_downloadRateWindow.Count > 0 && downloaded < _downloadRateWindow.First.Item2)
                {
                    // Data has been invalidated, reset window.
                    _downloadRateWindow.Reset();
                }
                _downloadRateWindow.Add(downloaded);

                // Add sample to ETA window
                if (_etaWindow.Count > 0 && downloaded < _etaWindow.First.Item2)
                {
                    _etaWindow.Reset();
                }
                _etaWindow.Add(downloaded);

                // Update download rate
                if (_downloadRateWindow.Count > 1)
                {
                    var dt = _downloadRateWindow.Last.Item1 - _downloadRateWindow.First.Item1;
                    var dbytes = _downloadRateWindow.Last.Item2 - _downloadRateWindow.First.Item2;
                    // The factor 1000 with DownloadRate in bytes per second means Item1 is in
                    // milliseconds. For example, 5,000,000 bytes over 5000 ms gives 1,000,000
                    // bytes per second.
                    DownloadRate = dt > 0 ? 1000.0 * dbytes / dt : 0;
                }

                if (_etaWindow.Count > 1)
                {
                    var dt = _etaWindow.Last.Item1 - _etaWindow.First.Item1;
                    var dbytes = _etaWindow.Last.Item2 - _etaWindow.First.Item2;
                    // The one-minute window gives a steadier rate than the five-second window
                    // behind DownloadRate. For example, 600 MB remaining at 2 MB/s gives 300
                    // seconds. A zero rate shows as zero time remaining.
                    var rate = dt > 0 ? 1000.0 * dbytes / dt : 0;
                    var remainingBytes = totalSize - downloaded;
                    TimeRemaining = rate > 0 ? TimeSpan.FromSeconds(remainingBytes / rate) : TimeSpan.Zero;
                }

                DownloadProgressPermille = downloadProgress;
                TotalProgressPermille = totalProgress;
            });
        }

        #region INotifyPropertyChanged boilerplate
        /// <summary>
        /// INotifyPropertyChanged interface; triggered when a property changed to let the UI know to update.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Marks a property as changed and triggers the PropertyChanged event handler.
        /// This is used by the UI to update the UI elements when properties change.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
