// Stand-in for the Windows API Code Pack's folder picker, which no package registry serves.
// It carries only the members the installer calls and hands on to WinForms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		None,
		Ok,
		Cancel
	}

	public class CommonOpenFileDialog
	{
		public bool IsFolderPicker { get; set; }

		public string FileName { get; private set; }

		public CommonFileDialogResult ShowDialog()
		{
			using (var dialog = new FolderBrowserDialog())
			{
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return CommonFileDialogResult.Cancel;
				}

				FileName = dialog.SelectedPath;
				return CommonFileDialogResult.Ok;
			}
		}
	}
}
