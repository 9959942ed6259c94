/*
 * Lets the user enter and save the key pair. The page edits the Account object passed in by the
 * main window. A click trims the keys into it and checks them against the service; on success it
 * saves them and moves to the query filters page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using QLogFetch.Models;

namespace QLogFetch.Pages
{
    public partial class AccountSettingsPage : Page
    {
        private MainWindow mainWindow;
        private Account account;

        public AccountSettingsPage(MainWindow mw, Account account)
        {
            this.InitializeComponent();

            this.mainWindow = mw;
            this.account = account;

            this.TextBox_AK.Text = account.AccessKey;
            this.TextBox_SK.Text = account.SecretKey;
            this.TextBlock_ErrorInfo.Visibility = Visibility.Hidden;
        }

        private void Button_SaveAccount_Click(object sender, RoutedEventArgs e)
        {
            this.account.AccessKey = this.TextBox_AK.Text.Trim();
            this.account.SecretKey = this.TextBox_SK.Text.Trim();

            // The check makes a network request on the UI thread, so the page waits until it
            // returns.
            if (AccountHelper.ValidateAccount(this.account))
            {
                this.mainWindow.SaveAccount(this.account);
                this.mainWindow.NaviToQueryFiltersPage();
                this.mainWindow.EnableQueryFilter();

                this.TextBlock_ErrorInfo.Visibility = Visibility.Hidden;
            }
            else
            {
                this.TextBlock_ErrorInfo.Text = "密钥验证失败，未保存更改";
                this.TextBlock_ErrorInfo.Visibility = Visibility.Visible;
            }
        }
    }
}
