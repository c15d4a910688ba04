using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace PrivoLor
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About(Window parentWindow, string fileAboutWeTell, Image icon = null)
        {
            InitializeComponent();
            if (parentWindow != null)
            {
                // Centring uses the outer sizes: with a parent 800 wide at Left 100 and a dialog
                // 400 wide, Left becomes 100 + 400 - 200 = 300.
                this.Top = parentWindow.Top + parentWindow.Height / 2 - this.Height / 2;
                this.Left = parentWindow.Left + parentWindow.Width / 2 - this.Width / 2;
            }
            if (icon != null)
            {
                this.Icon = icon.Source;
            }

            this.lblApp.Content = System.IO.Path.GetFileNameWithoutExtension(fileAboutWeTell);

            // GetVersionInfo reads the file on disk and throws FileNotFoundException when the path
            // does not exist, so fileAboutWeTell must be a path to a real file.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(fileAboutWeTell);
            this.lblVersion.Content = fileVersion.FileVersion;
            // The year range is taken from the local clock each time, covering the year before the
            // current one and the current one.
            this.lblCopyRights.Content = "© " + (DateTime.Now.AddYears(-1)).Year.ToString() + " - " + DateTime.Now.Year.ToString() + " Example Software Ltd. All Rigths Reserved.";
        }
    }
}
