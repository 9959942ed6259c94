/*
 * Deserialized log list response, whose Data maps each domain name to the logs found for it.
 */
using System;
using System.Collections.Generic;

namespace QLogFetch.Models
{
    public class FusionLogsResult
    {
        public Int32 Code { get; set; }
        public String Error { get; set; }

        public Dictionary<String, List<LogInfo>> Data { get; set; }
    }
}
