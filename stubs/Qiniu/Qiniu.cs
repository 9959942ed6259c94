// Stand-in for the provider's SDK, which can't be had here: only the members that QLogFetch
// calls, signing management requests and asking the RS host for a file's stat.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Qiniu.Util
{
    public class Mac
    {
        public Mac(string accessKey, string secretKey)
        {
            this.AccessKey = accessKey;
            this.SecretKey = secretKey;
        }

        public string AccessKey { get; private set; }
        public string SecretKey { get; private set; }
    }

    public class Auth
    {
        /// <summary>
        /// "QBox " + access key + ":" + URL-safe Base64 of HMAC-SHA1(secret key, path and query + "\n").
        /// </summary>
        public static string CreateManageToken(Mac mac, string url)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(mac.SecretKey)))
            {
                byte[] sign = hmac.ComputeHash(Encoding.UTF8.GetBytes(new Uri(url).PathAndQuery + "\n"));
                return "QBox " + mac.AccessKey + ":" + UrlSafeBase64(sign);
            }
        }

        internal static string UrlSafeBase64(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }
    }
}

namespace Qiniu.RS
{
    using Qiniu.Util;

    public class StatResult
    {
        /// <summary>
        /// The HTTP status of the answer, or -1 when none came.
        /// </summary>
        public int Code { get; set; }
    }

    public class BucketManager
    {
        public static string RSHOST = "rs.qiniu.com";

        private Mac mac;

        public BucketManager(Mac mac)
        {
            this.mac = mac;
        }

        public StatResult Stat(string bucket, string key)
        {
            string url = "http://" + RSHOST + "/stat/" + Auth.UrlSafeBase64(Encoding.UTF8.GetBytes(bucket + ":" + key));
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.Headers.Add("Authorization", Auth.CreateManageToken(this.mac, url));

            HttpWebResponse response;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
            }
            catch (WebException e)
            {
                response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    return new StatResult { Code = -1 };
                }
            }

            using (response)
            {
                return new StatResult { Code = (int)response.StatusCode };
            }
        }
    }
}
