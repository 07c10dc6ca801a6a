using System.Windows;
using TelveLin.Installer.Utilities;
using TelveLin.Installer.ViewModel;

namespace TelveLin.Installer
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();

			var viewModel = new MainViewModel();
			DataContext = viewModel;

			// An installation that was interrupted left its marker behind; pick it up again.
			string serialNumber;
			string destinationPath;
			if(MarkerFile.TryRead(out serialNumber , out destinationPath))
			{
				viewModel.Resume(serialNumber , destinationPath);
			}
		}
	}
}
