/*
 * Holds the client's shared constants and static helpers for timestamps and request signing.
 * GetSign drives the other helpers: it hashes the body, formats the supplied time two ways, and
 * builds a signing string from a request id, that time and the hash. It then derives a key through
 * four chained HmacSha256 calls starting from the secret key. It returns a header value naming the
 * access key id, the signed header names and the Base64 signature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Evralix.LTS.LOG.Utilities
{
    /// <summary>
    /// The no-retry codes are stored as strings, so a lookup must use the string form of a status
    /// code, such as "404".
    /// </summary>
    class LogConsts
    {
        /// <summary>
        /// 客户端标识
        /// </summary>
        public const string USER_AGENT = "log-net-sdk/v1.7.0";
        public const int LIMIT_LOG_SIZE = 5 * 1024 * 1024; // 5MB
        public const int LIMIT_LOG_COUNT = 4 * 1024 * 10;
        /// <summary>
        /// 默认重试次数
        /// </summary>
        public const int DEFAULT_LTS_RETRY_TIME = 2;
        /// <summary>
        /// http连接超时时间
        /// </summary>
        public const int DEFAULT_LTS_CONNECT_TIMEOUT = 30 * 1000;
        /// <summary>
        /// http读写超时时间
        /// </summary>
        public const int DEFAULT_LTS_READWRT_TIMEOUT = 60 * 1000;
        /// <summary>
        /// 重试间隔时间
        /// </summary>
        public const int DEFAULT_LTS_RETRY_INTERVALBASE = 100;
        /// <summary>
        /// 最大连接数量
        /// </summary>
        public const int DEFAULT_LTS_MAX_CONNECTIONS = 1000;
        /// <summary>
        /// 失败重试初始延迟.
        /// </summary>
        public const double DEFAULT_RETRY_DELAY_SECONDS = 0.5;
        /// <summary>
        /// 每次重试的退避乘数.
        /// </summary>
        public const double DEFAULT_RETRY_BACKOFF_Multiplier = 2.0;
        /// <summary>
        /// 默认不重试的响应码
        /// </summary>
        public static readonly List<string> DEFAULT_NO_RETRY_CODE = new List<string>()
        {
            "400","401","403","404"
        };
        /// <summary>
        /// 检查字段一致性
        /// </summary>
        public const bool CHECK_KEY = true;
        /// <summary>
        /// 加密算法
        /// </summary>
        public const String NAME_MD5 = "MD5";
        /// <summary>
        /// Header中的日志requestid
        /// </summary>
        public const String NAME_HEADER_REQUESTID = "x-log-requestid";
        /// <summary>
        /// Header中使用的日志压缩方式, lz4
        /// </summary>
        public const String VALUE_HEADER_COMPRESSTYPE_LZ4 = "lz4";
    }
    class Utils
    {
        /// <summary>
        /// Unit 0 gives seconds, 1 milliseconds, 2 microseconds and 3 nanoseconds, and any other
        /// value falls back to seconds. The cast truncates, so at 1500.5 ms after the epoch, units
        /// 0 to 3 give 1, 1500, 1500500 and 1500500000.
        /// </summary>
        public static long GetCurrentTimestamp(int unit = 0)
        {
            long result;
            DateTime utcNow = DateTime.UtcNow;
            switch (unit)
            {
                case 0:
                    result = (long)utcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    break;
                case 1:
                    result = (long)utcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
                    break;
                case 2:
                    result = (long)(utcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds * 1000);
                    break;
                case 3:
                    result = (long)(utcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds * 1000000);
                    break;
                default:
                    result = (long)utcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                    break;
            }
            return result;
        }

        public static string FormatNowTime(DateTime now_time, string format_string)
        {
            // The invariant culture keeps digits and separators independent of the thread's
            // culture.
            return now_time.ToString(format_string, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// BitConverter gives dashed uppercase pairs such as "AB-01", and removing dashes and
        /// lowering yields "ab01". A 32-byte hash therefore becomes 64 lowercase hex characters.
        /// </summary>
        public static string CalculateHash256(string body_string)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(body_string);
                byte[] hashBytes = sha256.ComputeHash(bodyBytes);
                // 转换为十六进制字符串
                string hexString = BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
                return hexString;
            }
        }
        /// <summary>
        /// Takes the message first and the key second, and GetSign's chained calls rely on that
        /// order.
        /// </summary>
        public static byte[] HmacSha256(byte[] data, byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }
        /// <summary>
        /// The T and Z in the date format are literal characters, so nowTime is printed as given,
        /// without conversion; a UTC time is needed for the Z to hold.
        /// </summary>
        public static string GetSign(string body, string newUuid, string ak, string sk, DateTime nowTime)
        {
            // 计算请求体的 SHA-256 哈希值
            string hashBody = Utils.CalculateHash256(body);
            // 格式化当前时间
            string dateStr = Utils.FormatNowTime(nowTime, "yyyyMMddTHHmmssZ");
            string dayStr = Utils.FormatNowTime(nowTime, "yyyyMMdd");

            // 构造 signingStr
            string signedHeaders = "evralix-eop-request-id:" + newUuid + "\n" + "eop-date:" + dateStr + "\n";
            // signedHeaders already ends in a newline, so two more put two blank lines between the
            // date line and the hex body hash.
            string signingStr = signedHeaders + "\n" + "\n" + hashBody;
            // 将 k_secret 转换为字节数组
            byte[] kSecretBytes = Encoding.UTF8.GetBytes(sk);

            // Each HMAC keys the next. The secret key signs the full time text, that result signs
            // the access key id and then the day text, and the last key signs the signing string.
            // Changing any input or the order changes the signature.
            byte[] kdate = Utils.HmacSha256(Encoding.UTF8.GetBytes(dateStr), kSecretBytes);
            byte[] kak = Utils.HmacSha256(Encoding.UTF8.GetBytes(ak), kdate);
            byte[] kday = Utils.HmacSha256(Encoding.UTF8.GetBytes(dayStr), kak);
            byte[] signatureBytes = Utils.HmacSha256(Encoding.UTF8.GetBytes(signingStr), kday);// 计算 HMAC-SHA256
            string signatureBase64 = Convert.ToBase64String(signatureBytes);
            // 格式化输出
            string signature = ak + " Headers=evralix-eop-request-id;" + "eop-date" + " Signature=" + signatureBase64;

            // The result is the access key id, then Headers= with both signed header names in
            // signing order, then Signature= with the Base64 value.
            return signature;
        }
    }
}
