/*
 * Lets the user pick an installation folder, either by choosing a drive from Drives or by browsing
 * for a custom folder, and then starts the installer. The drive list is built in a task that keeps
 * only ready drives of fixed, network, removable or unknown type. Its continuation fills Drives
 * and picks a default drive. Choosing a drive derives DestinationPath, and every change of
 * DestinationPath recomputes IsEnoughSpace against the product's installed size. StartInstallation
 * reads these values, advances the parent's wizard, and creates and starts the installer held by
 * the parent's DownloadAndInstallViewModel, together with a marker file that the installer's
 * Completed handler deletes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using TelveLin.Installer.Installer;
using TelveLin.Installer.Model;
using TelveLin.Installer.Utilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using System.Threading.Tasks;

namespace TelveLin.Installer.ViewModel
{
    public class DestinationSelectViewModel
        : ViewModelBase
    {
        #region Constructors

        public DestinationSelectViewModel(MainViewModel parent)
        {
            Parent = parent;

            // Both commands are disabled while the parent reports Thinking. Starting also needs a
            // DestinationPath, which stays null until a drive is selected or a folder is browsed.
            SetCustomLocationCommand = new RelayCommand(SetCustomLocation, () => !Parent.Thinking);
            StartInstallationCommand = new RelayCommand(StartInstallation, () => !Parent.Thinking && DestinationPath != null);

            Drives = new ObservableCollection<DriveInfo>();

            // Drives starts empty and is filled only in the ContinueOnUI continuation, so the page
            // shows no drives until that continuation has run.
            Task.Factory.StartOnThreadPool(() =>
            {
                List<DriveInfo> drives = new List<DriveInfo>();

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // Only include drives that are ready and are of a fixed, network, removable or unknown type.
                    if (drive.IsReady)
                    if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Network || drive.DriveType == DriveType.Removable || drive.DriveType == DriveType.Unknown)
                    {
                        drives.Add(drive);
                    }
                }

                return drives;
            }).ContinueOnUI(t =>
            {
                // A failure in the enumeration task surfaces here as an exception from t.Result,
                // and it is logged rather than rethrown.
                try
                {
                    DriveInfo bootDrive = null;
                    string bootDriveName = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));

                    // Add every drive, preferring the boot drive as the default selection.
                    foreach (DriveInfo drive in t.Result)
                    {
                        Drives.Add(drive);

                        // The first drive is kept as a fallback and is replaced only by a drive
                        // whose Name equals the root of the system folder. For example, with C:\
                        // and D:\ and the system folder on D:\, C:\ is taken first and D:\ then
                        // replaces it; if no name matches, the first drive stays.
                        if (bootDrive == null || drive.Name == bootDriveName)
                            bootDrive = drive;
                    }

                    // Assigning SelectedDrive also sets DestinationPath and so runs the free-space
                    // check. With no drives, bootDrive is null and nothing is selected.
                    SelectedDrive = bootDrive;

                    Parent.Log.Info("Got available drive list ({0} drive(s))", Drives.Count);
                }
                catch (Exception ex)
                {
                    Parent.Log.Error("Error querying available drive list: {0}", ex.ToString());
                    Parent.SyncLog();
                }
            });
        }

        #endregion
        #region Public methods

        public void SetCustomLocation()
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;

            // Cancelling the dialog leaves both the selected drive and the current path unchanged.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // A null drive does not touch DestinationPath. StartInstallation then takes the
                // free space from the root of DestinationPath instead of from a drive.
                SelectedDrive = null;
                DestinationPath = dialog.FileName;
            }
        }

        public void StartInstallation()
        {
            PrettySizeConverter converter = new PrettySizeConverter();

            // The warning appears only when IsEnoughSpace is false, and any answer other than Yes
            // aborts. For example, an installed size of 2 GB against 1 GB free shows both sizes
            // and asks for confirmation.
            if (!IsEnoughSpace && MessageBox.Show(String.Format("This application requires {0} of disk space, but only {1} is available on the selected drive. Do you want to attempt installation anyway?",
                converter.Convert(Parent.ProductData.InstalledSize, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture),
                converter.Convert((SelectedDrive ?? new DriveInfo(Directory.GetDirectoryRoot(DestinationPath))).AvailableFreeSpace, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)),
                "Insufficient Disk Space", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }

            // The wizard moves to the next page before the installer is created. The Completed
            // handler advances it once more.
            Parent.WizardSequence.GoToNextPage();

            // Start the installation process, passing in the necessary parameters.
            Parent.DownloadAndInstallViewModel.Installer = new Installer.Installer(Parent.ProductData.SerialNumber, DestinationPath, Parent.ProductData.PackageURLs, Parent.Log, Parent.SyncLog);
            // If the installer gets completed, we need to trigger the action.
            Parent.DownloadAndInstallViewModel.Installer.Completed += (sender_, e_) =>
            {
                MarkerFile.Delete();
                Parent.WizardSequence.GoToNextPage();
            };
            Parent.DownloadAndInstallViewModel.Installer.Start();

            // Write the temporary file to mark that the installation has started.
            MarkerFile.Write(Parent);
        }

        #endregion
        #region Properties

        public ObservableCollection<DriveInfo> Drives
        {
            get
            {
                return _drives;
            }
            private set
            {
                if (Equals(_drives, value))
                    return;

                _drives = value;

                RaisePropertyChanged("Drives");
            }
        }

        public string DestinationPath
        {
            get
            {
                return _destinationPath;
            }
            set
            {
                if (_destinationPath != value)
                {
                    _destinationPath = value;

                    RaisePropertyChanged("DestinationPath");

                    Parent.Log.Info("Destination path chosen: '{0}'", _destinationPath ?? "null");

                    // If the root can't be resolved or queried (null path, bad path, network
                    // share, drive not ready), the exception is swallowed and IsEnoughSpace is
                    // set, since the free space is unknown and StartInstallation could not show it.
                    try
                    {
                        DriveInfo drive = new DriveInfo(Directory.GetDirectoryRoot(_destinationPath));

                        // The path is checked against the free bytes of its root, so
                        // D:\Apps\Product is checked against D:\. An installed size exactly equal
                        // to the free space still counts as enough.
                        IsEnoughSpace = Parent.ProductData.InstalledSize <= drive.AvailableFreeSpace;
                    }
                    catch (Exception) { IsEnoughSpace = true; }

                    RaisePropertyChanged(() => DestinationPath);
                }
            }
        }

        /// <summary>
        /// This is false until the first DestinationPath is assigned. The start command cannot run
        /// before then, because DestinationPath is still null.
        /// </summary>
        public bool IsEnoughSpace
        {
            get
            {
                return _isEnoughSpace;
            }
            set
            {
                if (_isEnoughSpace == value)
                    return;

                _isEnoughSpace = value;
                RaisePropertyChanged("IsEnoughSpace");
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

        public DriveInfo SelectedDrive
        {
            get
            {
                return _selectedDrive;
            }
            set
            {
                if (Equals(_selectedDrive, value))
                    return;

                // A drive derives a path only when the parent and the product name are available.
                // Null clears the drive but keeps the current DestinationPath.
                if (value != null && Parent != null && Parent.ProductData != null && Parent.ProductData.Name != null)
                {
                    // For example, root C:\ and product name Product give C:\Product. The path,
                    // and with it the space check, is set before _selectedDrive changes.
                    DestinationPath = Path.Combine(value.RootDirectory.FullName, Parent.ProductData.Name);
                }

                if (_selectedDrive != value)
                {
                    _selectedDrive = value;

                    RaisePropertyChanged("SelectedDrive");

                    RaisePropertyChanged(() => SelectedDrive);
                }
            }
        }

        public ICommand SetCustomLocationCommand
        {
            get { return _setCustomLocationCommand; }
            private set
            {
                if (Equals(_setCustomLocationCommand, value))
                    return;

                _setCustomLocationCommand = value;

                RaisePropertyChanged("SetCustomLocationCommand");
            }
        }

        public ICommand StartInstallationCommand
        {
            get { return _startInstallationCommand; }
            private set
            {
                if (Equals(_startInstallationCommand, value))
                    return;

                _startInstallationCommand = value;

                RaisePropertyChanged("StartInstallationCommand");
            }
        }

        #endregion
        #region Fields

        private ObservableCollection<DriveInfo> _drives;
        private bool _isEnoughSpace;
        private MainViewModel _parent;
        ICommand _setCustomLocationCommand;
        ICommand _startInstallationCommand;

        private string _destinationPath;

        private DriveInfo _selectedDrive;

        #endregion
    }
}
