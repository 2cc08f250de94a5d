/*
 * Small shared helpers: log levels, a lowercase MD5 hex digest, LitJson parsing that turns any
 * failure into default(T), file checks and deletion, a millisecond Unix clock, a shared UIMutex
 * value and the social login kinds.
 */
using System;
using System.IO;
using System.Text;
using LitJson;

namespace Calveno
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public static class Crypto
    {
        /// <summary>Lowercase hex MD5 of the UTF-8 bytes.</summary>
        public static string MD5(string value)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Null is hashed as the empty string, so MD5(null) equals MD5("").
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? ""));
                var sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    // "x2" writes two lowercase hex digits per byte, so the 16-byte hash becomes
                    // 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }

    public static class ZJson
    {
        /// <summary>default(T) when the text is no JSON.</summary>
        public static T Deserialize<T>(string json)
        {
            try
            {
                return JsonMapper.ToObject<T>(json);
            }
            catch (Exception)
            {
                // Every exception from JsonMapper, including a type mismatch, ends here and gives
                // null for reference types and 0 for numbers.
                return default(T);
            }
        }
    }

    public static class FileHelper
    {
        public static bool CheckFileExist(string path)
        {
            return File.Exists(path);
        }

        /// <summary>Deletes the file when present; never throws.</summary>
        public static void SafeDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                // A failed delete is reported by its message through ZLog.Error and goes no
                // further.
                ZLog.Error(e.Message);
            }
        }
    }

    public static class DateTimeUtil
    {
        /// <summary>Unix time in milliseconds.</summary>
        public static long longStamp
        {
            // Being based on UtcNow, the stamp does not depend on the device's time zone.
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }
    }

    public static class SystemUtil
    {
        public static long UIMutex;
    }

    public class AccountManager
    {
        /// <summary>0 is no social login.</summary>
        public enum SocialType
        {
            WECHAT = 1,
            FACEBOOK = 2,
            ZALO = 3
        }
    }
}
