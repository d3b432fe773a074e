// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (Windows API Code Pack), which no served
// NuGet package holds: only the members the launcher calls, over WinForms' own dialogs.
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

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                // Folder picking uses WinForms' FolderBrowserDialog, not the shell's Open dialog
                // in pick-folders mode that the Code Pack shows.
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory })
                {
                    return Complete(dialog.ShowDialog(), dialog.SelectedPath);
                }
            }

            using (var dialog = new OpenFileDialog { InitialDirectory = InitialDirectory })
            {
                return Complete(dialog.ShowDialog(), dialog.FileName);
            }
        }

        private CommonFileDialogResult Complete(DialogResult result, string fileName)
        {
            if (result != DialogResult.OK)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = fileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
