using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using QLogFetch.Models;
using QLogFetch.Pages;

namespace QLogFetch
{
    public partial class MainWindow : Window
    {
        private string accountFile;
        private Account account;
        private string saveasFolder;
        private ObservableCollection<LogItem> downloading;

        private AccountSettingsPage accountSettingsPage;
        private QueryFiltersPage queryFiltersPage;
        private QueryResultsPage queryResultsPage;
        private DownloadSettingsPage downloadSettingsPage;

        public MainWindow()
        {
            this.InitializeComponent();

            this.accountFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.dat");
            this.account = AccountHelper.Load(this.accountFile);

            this.saveasFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
            Directory.CreateDirectory(this.saveasFolder);

            this.downloading = new ObservableCollection<LogItem>();
            this.DataGrid_Downloading.ItemsSource = this.downloading;

            this.accountSettingsPage = new AccountSettingsPage(this, this.account);
            this.queryFiltersPage = new QueryFiltersPage(this);
            this.queryResultsPage = new QueryResultsPage(this);
            this.downloadSettingsPage = new DownloadSettingsPage(this, this.saveasFolder);

            if (AccountHelper.ValidateAccount(this.account))
            {
                this.EnableQueryFilter();
                this.NaviToQueryFiltersPage();
            }
            else
            {
                this.showPage(this.accountSettingsPage);
            }
        }

        public Account GetAccount()
        {
            return this.account;
        }

        public void SaveAccount(Account account)
        {
            AccountHelper.Save(account, this.accountFile);
        }

        public void NaviToQueryFiltersPage()
        {
            this.showPage(this.queryFiltersPage);
        }

        public void EnableQueryFilter()
        {
            this.Button_QueryFilters.IsEnabled = true;
            this.Button_QueryResults.IsEnabled = true;
        }

        /// <summary>
        /// Starts the query on the results page with the account and shows that page.
        /// </summary>
        public void QueryLogs(string domains, DateTime startDay, DateTime endDay)
        {
            this.queryResultsPage.QueryLogs(this.account, domains, startDay, endDay);
            this.showPage(this.queryResultsPage);
        }

        public void SetSaveasFolder(string folder)
        {
            this.saveasFolder = folder;
        }

        public string GetSaveasFolder()
        {
            return this.saveasFolder;
        }

        public void AppendDownloading(LogItem item)
        {
            this.downloading.Add(item);
        }

        public void EnableDownloadView()
        {
            this.Button_Downloading.IsEnabled = true;
            this.showDownloading();
        }

        private void showPage(Page page)
        {
            this.DataGrid_Downloading.Visibility = Visibility.Collapsed;
            this.Frame_Main.Visibility = Visibility.Visible;
            this.Frame_Main.Navigate(page);
        }

        private void showDownloading()
        {
            this.Frame_Main.Visibility = Visibility.Collapsed;
            this.DataGrid_Downloading.Visibility = Visibility.Visible;
        }

        private void Button_AccountSettings_Click(object sender, RoutedEventArgs e)
        {
            this.showPage(this.accountSettingsPage);
        }

        private void Button_QueryFilters_Click(object sender, RoutedEventArgs e)
        {
            this.NaviToQueryFiltersPage();
        }

        private void Button_QueryResults_Click(object sender, RoutedEventArgs e)
        {
            this.showPage(this.queryResultsPage);
        }

        private void Button_Downloading_Click(object sender, RoutedEventArgs e)
        {
            this.showDownloading();
        }

        private void Button_DownloadSettings_Click(object sender, RoutedEventArgs e)
        {
            this.showPage(this.downloadSettingsPage);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.queryResultsPage.StopDownloading();
        }
    }
}
