/*
 * Checks, stores and loads an Account's key pair. ValidateAccount accepts keys only when a stat
 * call signed with them returns one of the accepted status codes. Save and Load keep the two keys
 * on two lines of a file, each shifted character by character against the EC digit string, and
 * Load reverses Save as long as the lines are read in the order they were written.
 */
using System;
using System.IO;

using Qiniu.Util;
using Qiniu.RS;

namespace QLogFetch.Models
{
    public class AccountHelper
    {
        private const string EC = "13876243875616392642326415971618238739625837417616282656";

        /// <summary>
        /// Keys shorter than 40 characters fail without a network call. Otherwise, a stat request
        /// for a bucket and key that need not exist tells usable keys apart by its status code, and
        /// any code not listed below returns false.
        /// </summary>
        public static bool ValidateAccount(Account account)
        {
            if (String.IsNullOrEmpty(account.AccessKey) || account.AccessKey.Length < 40 
                || String.IsNullOrEmpty(account.SecretKey) || account.SecretKey.Length < 40)
            {
                return false;
            }

            Mac mac = new Mac(account.AccessKey, account.SecretKey);
            BucketManager bucketManager = new BucketManager(mac);

            var statResult = bucketManager.Stat("NONE_EXIST_BUCKET", "NONE_EXIST_KEY");

            switch (statResult.Code)
            {
                case 200: // OK
                case 631: // 只在pandora上出现, 631的时候不存在NONE_EXIST_BUCKET和NONE_EXIST_KEY
                case 612: // 没有找到
                    return true;
            }

            return false;
        }

        public static Account Load(string file)
        {
            // A missing file yields an Account whose keys are both null.
            Account account = new Account();
            if (File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    account.AccessKey = Decrypt(sr.ReadLine());
                    account.SecretKey = Decrypt(sr.ReadLine());
                }
            }
            return account;
        }

        public static void Save(Account account, string file)
        {
            using (StreamWriter sw = new StreamWriter(file))
            {
                sw.WriteLine(Encrypt(account.AccessKey));
                sw.WriteLine(Encrypt(account.SecretKey));
            }
        }

        /// <summary>
        /// Each character is lowered by the digit at the same position in EC, cycling through EC
        /// when src is longer; with a digit 3, 'A' (65) becomes '&gt;' (62), and Decrypt adds the
        /// same digit back.
        /// </summary>
        private static string Encrypt(string src)
        {            
            char[] dst = new char[src.Length];
            int ecLength = EC.Length;
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = (char)(src[i] - EC[i % ecLength] + '0');
            }
            return new String(dst);
        }

        private static string Decrypt(string src)
        {
            char[] dst = new char[src.Length];
            int ecLength = EC.Length;
            for (int i = 0; i < src.Length; i++)
            {
                dst[i] = (char)(src[i] + EC[i % ecLength] - '0');
            }
            return new String(dst);
        }
    }
}
