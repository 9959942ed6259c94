/*
 * Holds the access key and secret key pair used to sign API requests.
 */
using System;

namespace QLogFetch.Models
{
    public class Account
    {
        public String AccessKey { get; set; }
        public String SecretKey { get; set; }
    }
}
