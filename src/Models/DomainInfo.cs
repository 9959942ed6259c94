/*
 * Carries the fields of one domain, the element type of FusionDomainsResult.DomainInfos.
 */
using System;

namespace QLogFetch.Models
{
    public class DomainInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }

        public string Cname { get; set; }
        public string SourceCname { get; set; }

        public string SourceHost { get; set; }
        public string SourceType { get; set; }
        public string SourceQiniuBucket { get; set; }

        public string SourceUrlScheme { get; set; }
    }
}
