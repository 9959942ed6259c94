using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Xunit;

using QLogFetch.Models;

namespace QLogFetch.Tests
{
    public class LogDownloaderTests
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "qlogfetch-save-" + Guid.NewGuid(), "logs");

        private LogDownloader start(params LogItem[] items)
        {
            LogDownloader downloader = new LogDownloader();
            downloader.SetFolder(this.folder);
            downloader.Append(items.ToList());
            downloader.Start();
            return downloader;
        }

        private string saved(LogItem item)
        {
            return Path.Combine(this.folder, item.Name);
        }

        private void writeCfg(LogItem item, long mtime)
        {
            Directory.CreateDirectory(Path.Combine(this.folder, "Refs"));
            File.WriteAllText(Path.Combine(this.folder, "Refs", item.Name + ".cfg"), mtime + Environment.NewLine);
        }

        [Fact]
        public void DownloadsBothItemsCompleteAndExact()
        {
            LogItem first = TestServer.CreateLog("both-1.gz", 50000);
            LogItem second = TestServer.CreateLog("both-2.gz", 3000);

            this.start(first, second);

            Assert.True(TestServer.WaitFor(() => File.Exists(this.saved(first)) && File.Exists(this.saved(second))));
            Assert.Equal(TestServer.Content(first), File.ReadAllBytes(this.saved(first)));
            Assert.Equal(TestServer.Content(second), File.ReadAllBytes(this.saved(second)));
        }

        [Fact]
        public void ResumesATmpOfTheSameMtimeAndStartsOverForAnother()
        {
            LogItem same = TestServer.CreateLog("resume-same.gz", 40000);
            LogItem other = TestServer.CreateLog("resume-other.gz", 30000);
            Directory.CreateDirectory(this.folder);
            File.WriteAllBytes(this.saved(same) + ".tmp", TestServer.Content(same).Take(12345).ToArray());
            this.writeCfg(same, same.Mtime);
            File.WriteAllBytes(this.saved(other) + ".tmp", Enumerable.Repeat((byte)0xFF, 12345).ToArray());
            this.writeCfg(other, other.Mtime - 60);

            this.start(same, other);

            Assert.True(TestServer.WaitFor(() => File.Exists(this.saved(same)) && File.Exists(this.saved(other))));
            Assert.Equal(TestServer.Content(same), File.ReadAllBytes(this.saved(same)));
            Assert.Equal(TestServer.Content(other), File.ReadAllBytes(this.saved(other)));
        }

        [Fact]
        public void LeavesACompleteFileAndReplacesOneOfAnotherSize()
        {
            LogItem item = TestServer.CreateLog("complete.gz", 2000);
            LogItem wrong = TestServer.CreateLog("wrong-size.gz", 3000);
            Directory.CreateDirectory(this.folder);
            File.WriteAllBytes(this.saved(item), new byte[2000]);
            this.writeCfg(item, item.Mtime);
            File.WriteAllBytes(this.saved(wrong), new byte[100]);
            File.WriteAllBytes(this.saved(wrong) + ".old", new byte[50]);

            this.start(item, wrong);

            Assert.True(TestServer.WaitFor(() => !File.Exists(Path.Combine(this.folder, "Refs", item.Name + ".cfg"))
                && File.Exists(this.saved(wrong)) && new FileInfo(this.saved(wrong)).Length == 3000));
            Assert.Equal(new byte[2000], File.ReadAllBytes(this.saved(item)));
            Assert.Equal(TestServer.Content(wrong), File.ReadAllBytes(this.saved(wrong)));
            Assert.Equal(new byte[100], File.ReadAllBytes(this.saved(wrong) + ".old"));
        }

        [Fact]
        public void FetchesNothingAfterAbort()
        {
            LogItem item = TestServer.CreateLog("aborted.gz", 2000);
            LogDownloader downloader = new LogDownloader();
            downloader.SetFolder(this.folder);
            downloader.Abort();
            downloader.Append(item);

            downloader.Start();
            Thread.Sleep(300);

            Assert.Empty(Directory.GetFiles(this.folder, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void SkipsANameThatLeadsOutsideTheFolder()
        {
            LogItem outside = TestServer.CreateLog("outside.gz", 2000);
            outside.Name = "../outside.gz";
            LogItem inside = TestServer.CreateLog("inside.gz", 2000);

            this.start(outside, inside);

            Assert.True(TestServer.WaitFor(() => File.Exists(this.saved(inside))));
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(this.folder), "outside*", SearchOption.AllDirectories));
        }
    }
}
