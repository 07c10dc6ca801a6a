/*
 * Drives the installer wizard. It builds the page view models and the ordered page sequence and
 * holds the state they share: product data, the busy flag and the install log. Server calls run in
 * the background, and their results are applied back on the UI thread. A serial check, started
 * from the serial page or from Resume, fills ProductData, and Resume then jumps straight to the
 * download page and starts installing. SyncLog uploads the log for the current serial after each
 * check and is also passed to the installer as a callback.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using TelveLin.Installer.Model;
using TelveLin.Installer.Utilities;

namespace TelveLin.Installer.ViewModel
{
	public class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// Log is created before everything else so the launch message and every later step have
		/// it. Pages are added in display order, and the first page added is the one GoBackCommand
		/// treats as having nothing before it.
		/// </summary>
		public MainViewModel()
		{
			this.Log = new InstallLog();

			this.SerialVerificationViewModel  = new SerialVerificationViewModel(this);
			this.LicenseAgreementViewModel    = new LicenseAgreementViewModel  (this);
			this.DestinationSelectViewModel   = new DestinationSelectViewModel (this);
			this.DownloadAndInstallViewModel  = new DownloadAndInstallViewModel(this);

			this.OpenFolderCommand = new RelayCommand(OpenFolder);
			this.CloseCommand      = new RelayCommand<Window>(w => w.Close());


			this.WizardSequence = new WizardSequence(this);
			this.WizardSequence.Pages.Add(this.SerialVerificationPage  = new WizardPage("Serial Verification"));
			this.WizardSequence.Pages.Add(this.LicenseAgreementPage    = new WizardPage("License Agreement"));
			this.WizardSequence.Pages.Add(this.DestinationSelectPage   = new WizardPage("Destination Select"));
			this.WizardSequence.Pages.Add(this.DownloadAndInstallPage  = new WizardPage("Download and Install"));
			this.WizardSequence.Pages.Add(this.SummaryPage             = new WizardPage("Summary"));
			this.WizardSequence.CurrentPage  = this.SerialVerificationPage;


			this.GoBackCommand = new RelayCommand(() =>
			                                      {
													  this.WizardSequence.GoToPreviousPage();
			                                      } , () =>
			                                      {
				                                      // Going back is blocked while a background check is
				                                      // running and on the first page.
				                                      return this.Thinking == false && this.WizardSequence.Pages.Count > 0 && this.WizardSequence.CurrentPage != this.WizardSequence.Pages[0];
			                                      });

			this.Log.Info("Installer launched");

			UpdateTimeSpecificGreeting();
			// The timer is referenced only through its Tick handler. It re-evaluates the greeting
			// every five seconds so the text changes when an hour boundary passes while the
			// installer is open.
			new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) , IsEnabled = true }.Tick += (sender , e) => UpdateTimeSpecificGreeting();
		}

		public void OpenFolder()
		{
			// Does nothing until a destination has been chosen. Process.Start on a folder path
			// opens that folder in the Windows shell.
			if(!String.IsNullOrEmpty(this.DestinationSelectViewModel.DestinationPath))
			{
				Process.Start(this.DestinationSelectViewModel.DestinationPath);
			}
		}

		public void SyncLog()
		{
			// With no product data there is no serial number to attach the log to.
			if(this.ProductData == null) { return; }

			if(_syncLogTask == null)
			{
				_syncLogTask = Task
				               .Factory
				               .StartOnThreadPool(() =>
				               {
								   ProductDatabase.SyncLog(this.ProductData.SerialNumber , Log);
				               });

				_syncLogTask
				.ContinueOnUI(t =>
				{
					// Clearing the field on the UI thread lets the next call start a fresh upload.
					_syncLogTask = null;
				});
			}
			else
			{
				// An upload is already running, so another SyncLog call is queued for when it
				// finishes. Entries added after that upload began then get an upload of their own.
				_syncLogTask.ContinueOnUI(t=> SyncLog());
			}
		}

		/// <summary>
		/// Re-runs the serial check for a saved serial and destination. If the order is still
		/// available, it goes straight to the download page and starts installing.
		/// </summary>
		public void Resume(string serialNumber , string destinationPath)
		{
			// Only one resume option for now.
			if(serialNumber.Length != 29) { return; }

			// Thinking stays true until the reply has been processed, which disables the back and
			// verify commands in the meantime.
			this.Thinking = true;

			this.WizardSequence.CurrentPage = this.SerialVerificationPage;

			// A 29-character serial is five 5-character groups with a separator after each of the
			// first four. The offsets 0, 6, 12, 18 and 24 skip the separators at 5, 11, 17 and 23,
			// so AAAAA-BBBBB-CCCCC-DDDDD-EEEEE fills the five boxes with AAAAA through EEEEE.
			this.SerialVerificationViewModel.SerialNumber1 = serialNumber.Substring( 0 , 5);
			this.SerialVerificationViewModel.SerialNumber2 = serialNumber.Substring( 6 , 5);
			this.SerialVerificationViewModel.SerialNumber3 = serialNumber.Substring(12 , 5);
			this.SerialVerificationViewModel.SerialNumber4 = serialNumber.Substring(18 , 5);
			this.SerialVerificationViewModel.SerialNumber5 = serialNumber.Substring(24 , 5);

			this.SerialVerificationViewModel.ErrorMessage = null;

			Log.Info("Checking serial number {0}" , serialNumber);

			Task
				.Factory
				.StartNew<ProductData>(() =>
				{
					var db = new ProductDatabase();
					return db.GetInstallationData(serialNumber);
				})
				.ContinueOnUI(t =>
				{
					// This runs on the UI thread, so view-model properties are set directly, and
					// the busy flag is cleared first whatever the outcome.
					this.Thinking = false;

					if(t.Status == TaskStatus.RanToCompletion)
					{
						switch (t.Result.OrderStatus)
						{
							case OrderStatus.Available:
								{
									this.ProductData = t.Result;
									if(!String.IsNullOrEmpty(this.ProductData.LogoURL))
									{
										this.SerialVerificationViewModel.DownloadLogo(this.ProductData.LogoURL);
									}

									this.DestinationSelectViewModel.DestinationPath = destinationPath;


									// Skips the licence and destination pages and uses the
									// destination passed in.
									this.WizardSequence.CurrentPage  = this.DownloadAndInstallPage;
									// The installer receives SyncLog as a callback, and the
									// Completed handler is attached before Start is called.
									this.DownloadAndInstallViewModel.Installer = new TelveLin.Installer.Installer.Installer(ProductData.SerialNumber , destinationPath , ProductData.PackageURLs , Log , SyncLog);
									// ReSharper disable once PossibleNullReferenceException
									this.DownloadAndInstallViewModel.Installer.Completed += (sender_ , e_) =>
									                                                     {
																							 // On completion the marker file is deleted and the
																							 // wizard moves from the download page to the summary
																							 // page, which comes next in the page order.
																							 MarkerFile.Delete();
																							 this.WizardSequence.GoToNextPage();
									                                                     };
									this.DownloadAndInstallViewModel.Installer.Start();
								}
								break;
							// Expired and Locked keep the user on the serial page with a fixed
							// message, followed by the server's own message on a blank line when
							// one is given. Any other status sets nothing.
							case OrderStatus.Expired:
								{
									this.SerialVerificationViewModel.ErrorMessage = "This order has expired. Please contact support.";

									if (!String.IsNullOrWhiteSpace(t.Result.OrderStatusMessage))
									{
										this.SerialVerificationViewModel.ErrorMessage += "\n\n" + t.Result.OrderStatusMessage;
									}
								}
								break;
							case OrderStatus.Locked:
								{
									this.SerialVerificationViewModel.ErrorMessage = "This order has been locked. Please contact support.";

									if (!String.IsNullOrWhiteSpace(t.Result.OrderStatusMessage))
									{
										this.SerialVerificationViewModel.ErrorMessage += "\n\n" + t.Result.OrderStatusMessage;
									}
								}
								break;
						}
					}
					else if(t.Status == TaskStatus.Faulted)
					{
						// Each inner exception overwrites the message, so with several exceptions
						// the last one decides the text. Returning true marks them all as handled,
						// so Handle rethrows nothing.
						Log.Error("Serial verification failed: {0}" , t.Exception.ToString());

						t.Exception.Flatten().Handle(ex =>
													 {
														 if (ex is SerialNumberNotFoundException) { this.SerialVerificationViewModel.ErrorMessage = Strings.SerialNumberNotFoundError;}
														 else if (ex is InvalidDataException)     { this.SerialVerificationViewModel.ErrorMessage = Strings.ProductDataInvalidError;     }
														 else                                     { this.SerialVerificationViewModel.ErrorMessage = Strings.ProductDatabaseCommunicationError; }

														 return true;
													 });
					}

					// Runs for every outcome, including cancellation.
					SyncLog();
				});
		}

		/// <summary>
		/// This setter, like the others below, raises PropertyChanged only when the value actually
		/// changes.
		/// </summary>
		public ProductData ProductData
		{
			get { return _productData; }
			set
			{
				if(Object.Equals(_productData , value)) { return; }
				_productData = value;
				RaisePropertyChanged("ProductData");
			}
		}
		private ProductData _productData;

		public BitmapImage ProductImage
		{
			get { return _productImage; }
			set
			{
				if(Object.Equals(_productImage , value)) { return; }
				_productImage = value;
				RaisePropertyChanged("ProductImage");
			}
		}
		private BitmapImage _productImage;


		public WizardSequence WizardSequence
		{
			get { return _wizardSequence; }
			private set
			{
				if(Object.Equals(_wizardSequence , value)) { return; }
				_wizardSequence = value;
				RaisePropertyChanged("WizardSequence");
			}
		}
		private WizardSequence _wizardSequence;

		/// <summary>
		/// True while a serial check is in flight. GoBackCommand here and VerifyCommand in
		/// SerialVerificationViewModel read it to decide whether they can run.
		/// </summary>
		public bool Thinking
		{ 
			get { return _thinking; }
			set
			{
				if(_thinking == value ) { return; }
				_thinking = value;
				RaisePropertyChanged("Thinking");
			}
		}
		private bool _thinking = false;

		public ICommand OpenFolderCommand
		{
			get { return _openFolderCommand; }
			private set
			{
				if(Object.Equals(_openFolderCommand , value)) { return; }
				_openFolderCommand = value;
				RaisePropertyChanged("OpenFolderCommand");
			}
		}
		private ICommand _openFolderCommand;

		public ICommand CloseCommand
		{
			get { return _closeCommand; }
			private set
			{
				if(Object.Equals(_closeCommand , value)) { return; }
				_closeCommand = value;
				RaisePropertyChanged("CloseCommand");
			}
		}
		private ICommand _closeCommand;

		public SerialVerificationViewModel SerialVerificationViewModel
		{
			get { return _serialVerificationViewModel; }
			private set
			{
				if(Object.Equals(_serialVerificationViewModel , value)) { return; }
				_serialVerificationViewModel = value;
				RaisePropertyChanged("SerialVerificationViewModel");
			}
		}
		private SerialVerificationViewModel _serialVerificationViewModel;

		public LicenseAgreementViewModel LicenseAgreementViewModel
		{
			get { return _licenseAgreementViewModel; }
			private set
			{
				if(Object.Equals(_licenseAgreementViewModel , value)) { return; }
				_licenseAgreementViewModel = value;
				RaisePropertyChanged("LicenseAgreementViewModel");
			}
		}
		private LicenseAgreementViewModel _licenseAgreementViewModel;

		public DestinationSelectViewModel DestinationSelectViewModel
		{
			get { return _destinationSelectViewModel; }
			private set
			{
				if(Object.Equals(_destinationSelectViewModel , value)) { return; }
				_destinationSelectViewModel = value;
				RaisePropertyChanged("DestinationSelectViewModel");
			}
		}
		private DestinationSelectViewModel _destinationSelectViewModel;

		public DownloadAndInstallViewModel DownloadAndInstallViewModel
		{
			get { return _downloadAndInstallViewModel; }
			private set
			{
				if(Object.Equals(_downloadAndInstallViewModel , value)) { return; }
				_downloadAndInstallViewModel = value;
				RaisePropertyChanged("DownloadAndInstallViewModel");
			}
		}
		private DownloadAndInstallViewModel _downloadAndInstallViewModel;

		public WizardPage SerialVerificationPage
		{
			get { return _serialVerificationPage; }
			private set
			{
				if(Object.Equals(_serialVerificationPage , value)) { return; }
				_serialVerificationPage = value;
				RaisePropertyChanged("SerialVerificationPage");
			}
		}
		private WizardPage _serialVerificationPage;
		public WizardPage LicenseAgreementPage
		{
			get { return _licenseAgreementPage; }
			private set
			{
				if(Object.Equals(_licenseAgreementPage , value)) { return; }
				_licenseAgreementPage = value;
				RaisePropertyChanged("LicenseAgreementPage");
			}
		}
		private WizardPage _licenseAgreementPage;
		public WizardPage DestinationSelectPage
		{
			get { return _destinationSelectPage; }
			private set
			{
				if(Object.Equals(_destinationSelectPage , value)) { return; }
				_destinationSelectPage = value;
				RaisePropertyChanged("DestinationSelectPage");
			}
		}
		private WizardPage _destinationSelectPage;
		public WizardPage DownloadAndInstallPage
		{
			get { return _downloadAndInstallPage; }
			private set
			{
				if(Object.Equals(_downloadAndInstallPage , value)) { return; }
				_downloadAndInstallPage = value;
				RaisePropertyChanged("DownloadAndInstallPage");
			}
		}
		private WizardPage _downloadAndInstallPage;
		public WizardPage SummaryPage
		{
			get { return _summaryPage; }
			private set
			{
				if(Object.Equals(_summaryPage , value)) { return; }
				_summaryPage = value;
				RaisePropertyChanged("SummaryPage");
			}
		}
		private WizardPage _summaryPage;
		public ICommand GoBackCommand
		{
			get { return _goBackCommand; }
			private set
			{
				if(Object.Equals(_goBackCommand , value)) { return; }
				_goBackCommand = value;
				RaisePropertyChanged("GoBackCommand");
			}
		}
		private ICommand _goBackCommand;

		public InstallLog Log
		{
			get { return _log; }
			private set
			{
				if(Object.Equals(_log , value)) { return; }
				_log = value;
				RaisePropertyChanged("Log");
			}
		}
		private InstallLog _log;

		public long? LogID
		{
			get { return _logID; }
			private set
			{
				if(Object.Equals(_logID , value)) { return; }
				_logID = value;
				RaisePropertyChanged("LogID");
			}
		}
		private long? _logID;


		public string TimeSpecificGreeting
		{
			get { return _timeSpecificGreeting; }
			private set
			{
				if(String.Equals(_timeSpecificGreeting , value , StringComparison.Ordinal)) { return; }
				_timeSpecificGreeting = value;
				RaisePropertyChanged("TimeSpecificGreeting");
			}
		}
		private string _timeSpecificGreeting;
		/// <summary>
		/// Hours 3 to 11 give morning, 12 to 16 give afternoon, and every other hour, including
		/// just after midnight, gives evening. For example, 02:30 shows "Good evening" and 12:00
		/// shows "Good afternoon".
		/// </summary>
		private void UpdateTimeSpecificGreeting()
		{
			var now = DateTime.Now;

			if(now.Hour >=  3 && now.Hour < 12)
			{
				this.TimeSpecificGreeting = "Good morning";
			}
			else if(now.Hour >= 12 && now.Hour < 17)
			{
				this.TimeSpecificGreeting = "Good afternoon";
			}
			else
			{
				this.TimeSpecificGreeting = "Good evening";
			}
		}
		
		/// <summary>
		/// Holds the log upload that is running, or null when there is none; SyncLog checks it so
		/// it never starts a second upload alongside the first.
		/// </summary>
		private Task _syncLogTask = null;
	}
}
