/*
 * Downloads queued log items into a chosen folder and resumes partial downloads. Callers Append
 * items, call SetFolder, then Start, which hands each queued item to a thread-pool worker and
 * returns at once; SetFolder must come first because every worker reads both folder fields. A
 * worker writes into a .tmp file, keeps the log's mtime in a .cfg file under Refs, and renames the
 * .tmp file once its length matches the expected size. Abort sets a flag that stops Start from
 * dispatching more and stops running workers at their next read.
 */
using System;
using System.Reflection;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;


namespace QLogFetch.Models
{
    public class LogDownloader
    {
        private string saveasDirectory;
        private string refCfgDirectory;

        private Queue<LogItem> queue;

        private bool cancelled;

        public LogDownloader()
        {
            this.queue = new Queue<LogItem>();
            this.cancelled = false;
        }

        public void SetFolder(string saveasFolder)
        {
            this.saveasDirectory = saveasFolder;
            // Creates the Refs folder that holds one .cfg file per log.
            this.refCfgDirectory = Path.Combine(this.saveasDirectory, "Refs");
            if (!Directory.Exists(this.refCfgDirectory))
            {
                Directory.CreateDirectory(this.refCfgDirectory);
            }
        }

        public void Append(LogItem item)
        {
            this.queue.Enqueue(item);
        }

        public void Append(List<LogItem> items)
        {
            foreach (var i in items)
            {
                this.queue.Enqueue(i);
            }
        }

        public void Start()
        {
            // Items still queued after a cancel stay in the queue.
            while (this.queue.Count > 0)
            {
                if (cancelled)
                {
                    break;
                }

                var item = this.queue.Dequeue();
                ThreadPool.QueueUserWorkItem(download, item);
            }
        }

        public void Abort()
        {
            this.cancelled = true;
        }

        private void download(object item)
        {
            LogItem li = item as LogItem;

            string url = li.Url;
            
            string sfn = Path.Combine(this.saveasDirectory, li.Name);
            string sfnTemp = sfn + ".tmp";
            string sfc = Path.Combine(this.refCfgDirectory, li.Name + ".cfg");
            long targetSize = li.Size;
            long mTime = li.Mtime;

            // A name such as ..\x resolves outside the folders, and such an item is skipped
            // without any download.
            if (!isInsideFolder(this.saveasDirectory, sfn) || !isInsideFolder(this.refCfgDirectory, sfc))
            {
                return;
            }

            try
            {
                resumeableDownload(sfn, sfc, sfnTemp, url, targetSize, mTime);
            }
            catch (IOException)
            {
                // An item queued again while its first download still runs finds its files in
                // use; the first download goes on.
            }
        }

        /// <summary>
        /// The root gets a trailing separator so that C:\logs2\a does not pass as inside C:\logs.
        /// An empty folder means the current directory, and the case-insensitive match suits
        /// Windows paths.
        /// </summary>
        private static bool isInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void resumeableDownload(string sfn, string sfc, string sfnTemp, string url, long targetSize, long mTime)
        {            
            FileStream fs;
            Stream stream = null;
            long pos = 0;
            
            if (File.Exists(sfn))
            {
                FileInfo fi = new FileInfo(sfn);
                // A finished file of the expected size counts as done; a file of a different size
                // is renamed to .old, in place of any .old file left by an earlier run.
                if (fi.Length == targetSize)
                {
                    File.Delete(sfc);
                    return;
                }
                else
                {
                    File.Delete(sfn + ".old");
                    File.Move(sfn, sfn + ".old");
                }
            }

            // mf stays -1 when no .cfg exists and a new .cfg records this mTime; -1 does not match
            // an ordinary timestamp, so any old .tmp is started over.
            long mf = -1;
            if (File.Exists(sfc))
            {
                using (StreamReader sr = new StreamReader(sfc))
                {
                    mf = Int64.Parse(sr.ReadLine());
                }
            }
            else
            {
                using (StreamWriter sw = new StreamWriter(sfc))
                {
                    sw.WriteLine(mTime);
                }
            }

            // A .tmp file is resumed only when the recorded mtime matches, since a changed log
            // makes the saved bytes stale; otherwise FileMode.Create empties it.
            if (File.Exists(sfnTemp))
            {
                if(mf == mTime)
                {
                    fs = File.OpenWrite(sfnTemp);
                    fs.Seek(0, SeekOrigin.End);
                    pos = fs.Length;
                }
                else
                {
                    fs = new FileStream(sfnTemp, FileMode.Create);
                }
            }
            else
            {
                fs = new FileStream(sfnTemp, FileMode.Create);
            }

            try
            {
                HttpWebRequest wr = (HttpWebRequest)WebRequest.Create(url);
                wr.Method = "GET";

                var v = Assembly.GetExecutingAssembly().GetName().Version;
                wr.UserAgent = string.Format("QLogFetch/{0} (Windows; NET40)", v);

                // Only bytes from pos on are requested, so with 6000 bytes already in .tmp the
                // range starts at 6000.
                if (pos > 0)
                {
                    wr.AddRange(pos);
                }

                stream = wr.GetResponse().GetResponseStream();

                byte[] buffer = new byte[4096];
                int bytesRead = stream.Read(buffer, 0, 4096);
                while (bytesRead > 0)
                {
                    fs.Write(buffer, 0, bytesRead);
                    // pos counts the resumed length plus every byte read, so it equals the .tmp
                    // length.
                    pos += bytesRead;
                    if (cancelled)
                    {
                        // The throw leaves through the catch below, which closes the files and
                        // keeps the partial .tmp for a later resume.
                        throw new Exception("Downloading task is cancelled");
                    }

                    bytesRead = stream.Read(buffer, 0, 4096);
                }

                fs.Close();
                stream.Close();
            }
            catch (Exception)
            {
                fs.Close();
                // Closing the response stream releases the connection after a cancel or a failed
                // read.
                if (stream != null)
                {
                    stream.Close();
                }
            }

            // A short or failed download leaves pos below targetSize and the .tmp file in place.
            // For example, 6000 resumed bytes plus 4000 read match a 10000-byte target and trigger
            // the rename, while the .cfg file stays until a later run finds the finished file.
            if (pos == targetSize)
            {
                File.Move(sfnTemp, sfn);
            }
        }

        /// <summary>
        /// Turns seconds since the Unix epoch into a DateTime by adding them to the epoch converted
        /// to local time.
        /// </summary>
        private DateTime fromUnixTimeStamp(long ticks)
        {
            return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1))
                .AddSeconds(ticks);
        }
    }
}
