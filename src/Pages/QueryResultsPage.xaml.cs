/*
 * Queries the log list for a domain string over a range of days and lets the user pick results to
 * download. QueryLogs clears the results, keeps the account and calls BatchQuery, which queues one
 * executeQuery per day on the thread pool. Each worker posts the request, parses the JSON reply
 * and adds new items to logResults through the Dispatcher, because the grid is bound to that
 * collection. logNames is read on workers but changed only on the UI thread. The add-to-queue
 * button passes selected items to the LogDownloader and the main window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Qiniu.Util;

using Newtonsoft.Json;

using QLogFetch.Models;

namespace QLogFetch.Pages
{
    public partial class QueryResultsPage : Page
    {
        private MainWindow mainWindow;
        /// <summary>
        /// Raw names as the service returns them, before the v2 trimming, used only to skip
        /// duplicates.
        /// </summary>
        private List<String> logNames;
        private ObservableCollection<LogItem> logResults;
        private Account account;
        /// <summary>
        /// One downloader serves every add-to-queue click and StopDownloading.
        /// </summary>
        private LogDownloader logDownloader;

        public QueryResultsPage(MainWindow mw)
        {
            this.InitializeComponent();

            this.mainWindow = mw;

            this.logNames = new List<string>();
            this.logResults = new ObservableCollection<LogItem>();

            this.DataGrid_LogResults.ItemsSource = this.logResults;

            this.logDownloader = new LogDownloader();
        }

        private void executeQuery(object req)
        {
            FusionLogsRequest flr = req as FusionLogsRequest;

            string path = string.Format("http://{0}{1}", FusionEntry.HOST, FusionEntry.QLOG);
            string body = flr.ToJsonStr();
            string day = flr.Day;

            HttpWebRequest request = WebRequest.Create(path) as HttpWebRequest;

            request.Method = "POST";
            request.ContentType = "application/json";

            // The management token is signed with the account's keys for this URL and sent as the
            // Authorization header.
            string qiniuToken = Qiniu.Util.Auth.CreateManageToken(new Qiniu.Util.Mac(account.AccessKey, account.SecretKey), path);
            request.Headers.Add("Authorization", qiniuToken);

            var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            request.UserAgent = String.Format("QLogFetch/{0} (Windows; NET40)", v);

            try
            {
                using (var writer = new System.IO.StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(body);
                }

                using (var reader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
                {
                    FusionLogsResult result = JsonConvert.DeserializeObject<FusionLogsResult>(reader.ReadToEnd());
                    if (result != null && result.Data != null)
                    {
                        Dictionary<string, List<LogInfo>> logItems = result.Data;
                        // Keys of Data are domain names, and each becomes the Domain of its items.
                        foreach (string domain in logItems.Keys)
                        {
                            List<LogInfo> dataSet = logItems[domain];
                            if (dataSet != null && dataSet.Count > 0)
                            {
                                foreach (LogInfo li in dataSet)
                                {
                                    // The check runs on this worker thread, and again on the UI
                                    // thread where the add happens, so two days queried at once
                                    // cannot both add the same name.
                                    if (!this.logNames.Contains(li.Name))
                                    {
                                        string n = li.Name;
                                        // Substring(3) drops the first three characters whenever
                                        // the name contains v2 anywhere, so v2/a.gz becomes a.gz.
                                        if (n.Contains("v2")) n = n.Substring(3);

                                        LogItem item = new LogItem
                                        {
                                            Domain = domain,
                                            Day = day,
                                            Name = n,
                                            Size = li.Size,
                                            Mtime = li.Mtime,
                                            Url = li.Url
                                        };

                                        // Invoke blocks the worker until the UI thread has added
                                        // the item, since the ObservableCollection is bound to the
                                        // grid.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            if (!this.logNames.Contains(li.Name))
                                            {
                                                this.logNames.Add(li.Name);
                                                this.logResults.Add(item);
                                            }
                                        }), null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed day is reported on the UI thread instead of ending the program.
                Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(String.Format("查询 {0} 的日志失败：{1}", day, ex.Message))));
            }
        }

        public void BatchQuery(string domains, DateTime startDay, DateTime endDay)
        {
            // The limit of 16 worker and 16 I/O threads applies to the whole process, so it also
            // caps how many downloads the LogDownloader runs at once.
            ThreadPool.SetMaxThreads(16, 16);

            DateTime dt = startDay;
            // Both ends are included, so a start and end three days apart queue four requests and
            // a start after the end queues none; days finish in any order.
            while (dt <= endDay)
            {
                FusionLogsRequest flr = new FusionLogsRequest()
                {
                    Day = dt.ToString("yyyy-MM-dd"),
                    Domains = domains
                };
                ThreadPool.QueueUserWorkItem(executeQuery, flr);

                dt = dt.AddDays(1);
            }
        }

        public void QueryLogs(Account account, string domains, DateTime startDay, DateTime endDay)
        {
            // Both lists are cleared together, so a name seen in an earlier query can show up
            // again.
            this.logNames.Clear();
            this.logResults.Clear();

            this.account = account;

            BatchQuery(domains, startDay, endDay);
        }

        /// <summary>
        /// Focuses the clicked editable cell and selects it, or its row in full-row mode, before
        /// the grid handles the click.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }

                if (this.DataGrid_LogResults.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    if (!cell.IsSelected)
                        cell.IsSelected = true;
                }
                else
                {
                    DataGridRow row = FindVisualParent<DataGridRow>(cell);
                    if (row != null && !row.IsSelected)
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the element itself first, then each visual parent, and returns null when none is
        /// a T.
        /// </summary>
        static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        private void LogResults_SelectAll_Click(object sender, MouseButtonEventArgs e)
        {
            foreach (var item in this.logResults)
            {
                item.Selected = true;
            }
        }

        private void LogResults_SelectRev_Click(object sender, MouseButtonEventArgs e)
        {
            foreach (var item in this.logResults)
            {
                item.Selected = item.Selected ? false : true;
            }
        }

        private void LogResults_SelectNon_Click(object sender, MouseButtonEventArgs e)
        {
            foreach (var item in this.logResults)
            {
                item.Selected = false;
            }

            this.DataGrid_LogResults.Focus();
            // SelectedIndex -1 also clears the grid's own row selection, which is separate from
            // the Selected flags.
            this.DataGrid_LogResults.SelectedIndex = -1;
        }

        private void LogResults_AddToDownloadQueue_Click(object sender, MouseButtonEventArgs e)
        {
            // Every selected item goes to both the downloader and the main window's list, and
            // items added by an earlier click are queued again if still selected.
            foreach (var item in this.logResults)
            {
                if (item.Selected)
                {
                    this.logDownloader.Append(item);
                    this.mainWindow.AppendDownloading(item);
                }
            }

            string saveasFolder = this.mainWindow.GetSaveasFolder();

            // The folder is set after appending and before Start, since Start dispatches workers
            // that read it at once; Start returns while downloads go on in the background.
            this.logDownloader.SetFolder(saveasFolder);
            this.logDownloader.Start();

            this.mainWindow.EnableDownloadView();
        }

        public void StopDownloading()
        {
            // Stops running downloads at their next read and keeps Start from dispatching more.
            this.logDownloader.Abort();
        }
    }
}
