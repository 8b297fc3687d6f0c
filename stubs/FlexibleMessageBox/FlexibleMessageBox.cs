// Replacement for JR.Utils.GUI.Forms.FlexibleMessageBox, which the registry here does not serve. It
// holds only the member that MainWindow.cs calls and hands on to Windows Forms' MessageBox.
namespace JR.Utils.GUI.Forms
{
    public static class FlexibleMessageBox
    {
        public static System.Windows.Forms.DialogResult Show(string text, string caption)
        {
            return System.Windows.Forms.MessageBox.Show(text, caption);
        }
    }
}
