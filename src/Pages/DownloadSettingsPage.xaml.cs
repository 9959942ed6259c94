/*
 * Shows the download folder, opens it in Explorer and lets the user pick a new one, which is
 * passed to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace QLogFetch.Pages
{
    public partial class DownloadSettingsPage : Page
    {
        private MainWindow mainWindow;
        private string saveasFolder;

        public DownloadSettingsPage(MainWindow mw, string folder)
        {
            this.InitializeComponent();

            this.mainWindow = mw;
            this.saveasFolder = folder;
            this.TextBox_SaveasFolder.Text = this.saveasFolder;
        }

        private void Button_OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(this.saveasFolder))
            {
                System.Diagnostics.Process.Start("explorer", this.saveasFolder);
            }
        }

        private void Button_SetFolder_Click(object sender, RoutedEventArgs e)
        {
            // oldFolder is read before the dialog so that the cleanup below can compare it with
            // the result; cancelling leaves saveasFolder unchanged.
            string oldFolder = this.TextBox_SaveasFolder.Text.Trim();

            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                this.saveasFolder = dialog.SelectedPath;
                this.TextBox_SaveasFolder.Text = this.saveasFolder;
                this.mainWindow.SetSaveasFolder(this.saveasFolder);
            }

            // A replaced folder is deleted only when no file exists anywhere under it. An old
            // folder holding just an empty Refs subfolder is removed, while one with any log file
            // stays.
            if (!string.Equals(oldFolder, this.saveasFolder)
                && System.IO.Directory.Exists(oldFolder)
                && System.IO.Directory.GetFiles(oldFolder, "*.*", System.IO.SearchOption.AllDirectories).Length == 0)
            {
                System.IO.Directory.Delete(oldFolder, true);
            }
        }
    }
}
