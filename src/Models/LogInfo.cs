/*
 * One log entry as the log list returns it; Size and Mtime drive the download checks.
 */
namespace QLogFetch.Models
{
    public class LogInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public long Mtime { get; set; }
        public string Url { get; set; }
    }
}
