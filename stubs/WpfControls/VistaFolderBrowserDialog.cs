// Stand-in for Ookii.Dialogs.Wpf (not available as a package): VistaFolderBrowserDialog over the Windows Forms folder dialog, with
// the members OCM_Manager's code uses.
using System;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; } = string.Empty;

        /// <summary>Kept for the callers; the Windows Forms dialog of .NET Framework shows the description inside the dialog.</summary>
        public bool UseDescriptionForTitle { get; set; }

        public string SelectedPath { get; set; } = string.Empty;

        public bool? ShowDialog(Window owner)
        {
            using (var dialog = new Forms.FolderBrowserDialog { Description = Description, SelectedPath = SelectedPath })
            {
                Forms.DialogResult result = owner == null
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerHandle(new WindowInteropHelper(owner).Handle));
                if (result != Forms.DialogResult.OK)
                    return false;
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private class OwnerHandle : Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
