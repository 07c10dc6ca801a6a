/*
 * Backs the page for the running installation. It exposes commands to pause, resume and cancel the
 * Installer that DestinationSelectViewModel assigns, and one to return to serial entry. Pause and
 * resume call the Installer's Stop and Start directly, while cancelling asks for confirmation,
 * stops the Installer and advances the parent's wizard.
 */
using System.Windows;
using System.Windows.Input;
using TelveLin.Installer.Installer;
using TelveLin.Installer.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;

namespace TelveLin.Installer.ViewModel
{
    public class DownloadAndInstallViewModel
        : ViewModelBase
    {
        #region Constructors

        public DownloadAndInstallViewModel(MainViewModel parent)
        {
            Parent = parent;

            CancelCommand = new RelayCommand(Cancel);

            // Both checks use Installer?.Running, so while no installer is assigned both
            // comparisons are false and both commands stay disabled. Once an installer exists,
            // exactly one of the two is enabled, depending on Running.
            PauseCommand = new RelayCommand(() => Installer.Stop(), () => Installer?.Running == true);
            ResumeCommand = new RelayCommand(() => Installer.Start(), () => Installer?.Running == false);

            // All five serial fields are cleared before the jump. CurrentPage is assigned directly
            // rather than stepped back, so the sequence recomputes every page's IsCurrent and
            // IsComplete flags for the serial page.
            BackToSerialPageCommand = new RelayCommand(() =>
            {
                Parent.SerialVerificationViewModel.SerialNumber1 = "";
                Parent.SerialVerificationViewModel.SerialNumber2 = "";
                Parent.SerialVerificationViewModel.SerialNumber3 = "";
                Parent.SerialVerificationViewModel.SerialNumber4 = "";
                Parent.SerialVerificationViewModel.SerialNumber5 = "";
                Parent.WizardSequence.CurrentPage = Parent.SerialVerificationPage;
            });
        }

        #endregion

        /// <summary>
        /// Only a Yes answer stops the installer and advances the wizard. Any other answer returns
        /// with nothing changed.
        /// </summary>
        public void Cancel()
        {
            // The user has chosen to cancel the operation. Confirm the action.
            if (MessageBox.Show("Are you sure you want to cancel the installation? You can continue the installation at a later time by reopening the TelveLin Installer.",
                "Cancel Installation", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }
            
            Installer.Stop();

            // This moves past the progress page, the same step the installer's Completed handler
            // takes on success.
            Parent.WizardSequence.GoToNextPage();
        }

        #region Properties

        public ICommand BackToSerialPageCommand
        {
            get { return _backToSerialPageCommand; }
            private set
            {
                if (Equals(_backToSerialPageCommand, value))
                    return;

                _backToSerialPageCommand = value;

                RaisePropertyChanged("BackToSerialPageCommand");
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            private set
            {
                if (Equals(_cancelCommand, value))
                    return;

                _cancelCommand = value;

                RaisePropertyChanged("CancelCommand");
            }
        }

        /// <summary>
        /// The setter is public because DestinationSelectViewModel assigns a new Installer each
        /// time installation starts.
        /// </summary>
        public Installer.Installer Installer
        {
            get { return _installer; }
            set
            {
                if (Equals(_installer, value))
                    return;

                _installer = value;

                RaisePropertyChanged("Installer");
            }
        }

        public MainViewModel Parent
        {
            get { return _parent; }
            private set
            {
                if (Equals(_parent, value))
                    return;

                _parent = value;

                RaisePropertyChanged("Parent");
            }
        }

        public ICommand PauseCommand
        {
            get { return _pauseCommand; }
            private set
            {
                if (Equals(_pauseCommand, value))
                    return;

                _pauseCommand = value;

                RaisePropertyChanged("PauseCommand");
            }
        }

        public ICommand ResumeCommand
        {
            get { return _resumeCommand; }
            private set
            {
                if (Equals(_resumeCommand, value))
                    return;

                _resumeCommand = value;

                RaisePropertyChanged("ResumeCommand");
            }
        }

        #endregion
        #region Fields

        ICommand _backToSerialPageCommand;
        ICommand _cancelCommand;
        private Installer.Installer _installer;
        private MainViewModel _parent;
        ICommand _pauseCommand;
        ICommand _resumeCommand;
        
        #endregion
    }
}
