using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using QLogFetch.Models;

namespace QLogFetch.Pages
{
    public partial class QueryFiltersPage : Page
    {
        private MainWindow mainWindow;

        public QueryFiltersPage(MainWindow mw)
        {
            this.InitializeComponent();

            this.mainWindow = mw;

            this.DatePicker_StartDay.SelectedDate = DateTime.Today;
            this.DatePicker_EndDay.SelectedDate = DateTime.Today;
        }

        /// <summary>
        /// Lists the account's domains each time the page is shown, so a changed account is used.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Account account = this.mainWindow.GetAccount();
            string path = string.Format("http://{0}{1}", FusionEntry.HOST, FusionEntry.DOMAINS);

            HttpWebRequest request = WebRequest.Create(path) as HttpWebRequest;
            request.Method = "GET";

            string qiniuToken = Qiniu.Util.Auth.CreateManageToken(new Qiniu.Util.Mac(account.AccessKey, account.SecretKey), path);
            request.Headers.Add("Authorization", qiniuToken);

            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            request.UserAgent = String.Format("QLogFetch/{0} (Windows; NET40)", v);

            try
            {
                using (var reader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
                {
                    FusionDomainsResult result = JsonConvert.DeserializeObject<FusionDomainsResult>(reader.ReadToEnd());
                    this.ListBox_Domains.ItemsSource = result != null ? result.DomainInfos : null;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("获取域名列表失败：{0}", ex.Message));
            }
        }

        private void Button_Query_Click(object sender, RoutedEventArgs e)
        {
            string domains = string.Join(";", this.ListBox_Domains.SelectedItems.Cast<DomainInfo>().Select(d => d.Name));

            this.mainWindow.QueryLogs(domains, this.DatePicker_StartDay.SelectedDate.Value, this.DatePicker_EndDay.SelectedDate.Value);
        }
    }
}
