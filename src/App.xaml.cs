using System.Windows;

namespace TelveLin.Installer
{
	public partial class App : Application
	{
	}
}
