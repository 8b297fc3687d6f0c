// Replacement for the package Ookii.Dialogs.Wpf, which the registry here does not serve. It holds
// only the members that MainWindow.cs calls and hands on to the framework's own dialogs: WPF's
// Microsoft.Win32.OpenFileDialog and Windows Forms' FolderBrowserDialog.
using System.IO;

namespace Ookii.Dialogs.Wpf
{
    public class VistaOpenFileDialog
    {
        public bool Multiselect { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string Filter { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = Multiselect, Title = Title, Filter = Filter };
            // A folder given as the file name opens the dialog in that folder.
            if (Directory.Exists(FileName)) dialog.InitialDirectory = FileName;
            else dialog.FileName = FileName;
            bool? result = dialog.ShowDialog();
            if (result == true) FileName = dialog.FileName;
            return result;
        }
    }

    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; }
        // The .NET Framework folder dialog has no title of its own; it always shows the description.
        public bool UseDescriptionForTitle { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath, ShowNewFolderButton = ShowNewFolderButton })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
