using System.Collections.Generic;

namespace QLogFetch.Models
{
    public class FusionEntry
    {
        /// <summary>
        /// Log listing and domains paths are relative to this host; requests are built over plain
        /// http.
        /// </summary>
        public static string HOST = "fusion.qiniuapi.com";
        public static string QLOG = "/v2/tune/log/list";
        public static string DOMAINS = "/v2/domains";   
    }

    public class FusionDomainsResult
    {
        public int Code { get; set; }
        public string Error { get; set; }
        public string Marker { get; set; }
        public List<DomainInfo> DomainInfos { get; set; }
    }
}
