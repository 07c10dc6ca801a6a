/*
 * Handles the serial-number page. Five 5-character boxes are joined into a dashed serial, which is
 * checked against the product database off the UI thread, and the reply is applied on the UI
 * thread. An available order fills the parent's product data and licence languages, moves the
 * wizard forward and fetches the logo. Expired or locked orders and failed lookups set
 * ErrorMessage instead. The parent MainViewModel supplies the busy flag, the log and the other
 * page view models, and its Resume reuses DownloadLogo and ErrorMessage.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

using TelveLin.Installer.Model;
using TelveLin.Installer.Utilities;

namespace TelveLin.Installer.ViewModel
{
	public class SerialVerificationViewModel : ViewModelBase
	{
		public SerialVerificationViewModel(MainViewModel parent)
		{
			this.Parent = parent;

			// Verify is enabled only when no check is running and every box holds exactly five
			// characters. An empty (null) box fails the test because its null-conditional length
			// is null.
			this.VerifyCommand = new RelayCommand(Verify , () =>
			{
				return !Parent.Thinking && SerialNumber1?.Length == 5 && SerialNumber2?.Length == 5 && SerialNumber3?.Length == 5 && SerialNumber4?.Length == 5 && SerialNumber5?.Length == 5;
			});
		}

		public void Verify()
		{
			this.ErrorMessage = null;
			this.Parent.Thinking = true;

			// Five groups joined by four dashes give the same 29-character form that
			// MainViewModel.Resume accepts.
			string serialNumber = String.Join("-" , new string[] { SerialNumber1 , SerialNumber2 , SerialNumber3 , SerialNumber4 , SerialNumber5 });
			Parent.Log.Info("Checking serial number {0}" , serialNumber);

			Task
				.Factory
				.StartNew<ProductData>(() =>
				{
					var db = new ProductDatabase();
					return db.GetInstallationData(serialNumber);
				})
				.ContinueOnUI(t =>
				{
					this.Parent.Thinking = false;

					if (t.Status == TaskStatus.RanToCompletion)
					{
						switch (t.Result.OrderStatus)
						{
							case OrderStatus.Available:
								{
									this.Parent.ProductData = t.Result;


									// The language list is cleared before it is refilled so a
									// second successful check does not duplicate entries. The
									// first entry becomes the selected language, and if there are
									// none the current choice is left unchanged.
									this.Parent.LicenseAgreementViewModel.Languages.Clear();
									foreach(var entry in t.Result.LicenseURLs)
									{
										this.Parent.LicenseAgreementViewModel.AddLanguage(entry.Key, entry.Value);
									}
									if(t.Result.LicenseURLs.Count > 0)
									{
										this.Parent.LicenseAgreementViewModel.CurrentLanguage = t.Result.LicenseURLs[0].Key;
									}


									// Moves on to the licence agreement page, which is next in the
									// page order.
									this.Parent.WizardSequence.GoToNextPage();

									// Hack to force WPF to update its button's enabled state.
									var selectedDrive = this.Parent.DestinationSelectViewModel.SelectedDrive;
									this.Parent.DestinationSelectViewModel.SelectedDrive = null;
									this.Parent.DestinationSelectViewModel.SelectedDrive = selectedDrive;

									// The logo is requested after navigating, so the wizard does
									// not wait for it.
									if(!String.IsNullOrEmpty(t.Result.LogoURL))
									{
										this.DownloadLogo(t.Result.LogoURL);
									}

									Parent.Log.Info("Acquired product data for {0}" , this.Parent.ProductData.Name);
								}
								break;
							case OrderStatus.Expired:
								{
									this.ErrorMessage = "This order has expired. Please contact support.";

									if(!String.IsNullOrWhiteSpace(t.Result.OrderStatusMessage))
									{
										this.ErrorMessage += "\n\n" + t.Result.OrderStatusMessage;
									}
								}
								break;
							case OrderStatus.Locked:
								{
									this.ErrorMessage = "This order has been locked. Please contact support.";

									if(!String.IsNullOrWhiteSpace(t.Result.OrderStatusMessage))
									{
										this.ErrorMessage += "\n\n" + t.Result.OrderStatusMessage;
									}
								}
								break;
						}
					}
					else if (t.Status == TaskStatus.Faulted)
					{
						Parent.Log.Error("Serial verification failed: {0}" , t.Exception.ToString());

						// Each inner exception overwrites ErrorMessage, so the last one decides
						// the text. Returning true marks them all as handled, so nothing is
						// rethrown.
						t.Exception.Flatten().Handle(ex =>
						{
							if(ex is SerialNumberNotFoundException) { this.ErrorMessage = Strings.SerialNumberNotFoundError; }
							else if(ex is InvalidDataException) { this.ErrorMessage = Strings.ProductDataInvalidError; }
							else { this.ErrorMessage = Strings.ProductDatabaseCommunicationError; }

							return true;
						});
					}

					// The log, which now includes this check's entries, is uploaded whatever the
					// result, as long as product data exists.
					Parent.SyncLog();
				});
		}

		/// <summary>
		/// Fetches the image bytes on the thread pool and sets the parent's ProductImage on the UI
		/// thread. A failed or cancelled download leaves the current image as it is.
		/// </summary>
		public void DownloadLogo(string url)
		{
			Task
				.Factory
				.StartOnThreadPool<byte[]>(() =>
				{
					return HttpDownloader.Download(url);
				})
				.ContinueOnUI(t =>
				{
					if(t.Status != TaskStatus.RanToCompletion) { return; }

					this.Parent.ProductImage = ImageUtilities.LoadImage(t.Result);
				});
		}

		/// <summary>
		/// Cleared at the start of each check and set only when the order is not available or the
		/// lookup fails.
		/// </summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				if(String.Equals(_errorMessage , value , StringComparison.Ordinal)) { return; }
				_errorMessage = value;
				RaisePropertyChanged("ErrorMessage");
			}
		}
		private string _errorMessage;

		public MainViewModel Parent
		{
			get { return _parent; }
			private set
			{
				if(Object.Equals(_parent , value)) { return; }
				_parent = value;
				RaisePropertyChanged("Parent");
			}
		}
		private MainViewModel _parent;

		public string SerialNumber1
		{
			get { return _serialNumber1; }
			set
			{
				if(String.Equals(_serialNumber1 , value , StringComparison.Ordinal)) { return; }
				_serialNumber1 = value;
				RaisePropertyChanged("SerialNumber1");
			}
		}
		private string _serialNumber1;

		public string SerialNumber2
		{
			get { return _serialNumber2; }
			set
			{
				if(String.Equals(_serialNumber2 , value , StringComparison.Ordinal)) { return; }
				_serialNumber2 = value;
				RaisePropertyChanged("SerialNumber2");
			}
		}
		private string _serialNumber2;

		public string SerialNumber3
		{
			get { return _serialNumber3; }
			set
			{
				if(String.Equals(_serialNumber3 , value , StringComparison.Ordinal)) { return; }
				_serialNumber3 = value;
				RaisePropertyChanged("SerialNumber3");
			}
		}
		private string _serialNumber3;

		public string SerialNumber4
		{
			get { return _serialNumber4; }
			set
			{
				if(String.Equals(_serialNumber4 , value , StringComparison.Ordinal)) { return; }
				_serialNumber4 = value;
				RaisePropertyChanged("SerialNumber4");
			}
		}
		private string _serialNumber4;

		public string SerialNumber5
		{
			get { return _serialNumber5; }
			set
			{
				if(String.Equals(_serialNumber5 , value , StringComparison.Ordinal)) { return; }
				_serialNumber5 = value;
				RaisePropertyChanged("SerialNumber5");
			}
		}
		private string _serialNumber5;

		public ICommand VerifyCommand
		{
			get { return _verifyCommand; }
			private set
			{
				if(Object.Equals(_verifyCommand , value)) { return; }
				_verifyCommand = value;
				RaisePropertyChanged("VerifyCommand");
			}
		}
		private ICommand _verifyCommand;

	}
}
