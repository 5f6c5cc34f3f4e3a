/*
 * Holds the settings a log client reads (compression type, user agent, timeouts, connection limit
 * and retry policy), each starting from a default in LogConsts and exposed through a plain get/set
 * property. CheckClientConfig is a static gate that only reads those properties and answers true
 * or false, so callers can validate a config after setting its values.
 */
using System.Collections.Generic;

using Evralix.LTS.LOG.Utilities;

namespace Evralix.LTS.LOG
{
    public class ClientConfig
    {
        private string _compressType = LogConsts.VALUE_HEADER_COMPRESSTYPE_LZ4;
        private string _userAgent = LogConsts.USER_AGENT;
        private int _connectionTimeout = LogConsts.DEFAULT_LTS_CONNECT_TIMEOUT;
        private int _maxRetries = LogConsts.DEFAULT_LTS_RETRY_TIME;
        private int _requestTimeout = LogConsts.DEFAULT_LTS_READWRT_TIMEOUT;
        private int _retryInterval = LogConsts.DEFAULT_LTS_RETRY_INTERVALBASE;
        private int _maxConnections = LogConsts.DEFAULT_LTS_MAX_CONNECTIONS;
        private double _initialDelaySeconds = LogConsts.DEFAULT_RETRY_DELAY_SECONDS;
        private double _backoffMultiplier = LogConsts.DEFAULT_RETRY_BACKOFF_Multiplier;
        private List<string> _noRetryCode = LogConsts.DEFAULT_NO_RETRY_CODE;

        public int RetryIntervalBase { get { return this._retryInterval; } set { this._retryInterval = value; } }
        public int MaxConnections { get { return this._maxConnections; } set { this._maxConnections = value; } }
        public double InitialDelaySeconds { get { return this._initialDelaySeconds; } set { this._initialDelaySeconds = value; } }
        public double BackoffMultiplier { get { return this._backoffMultiplier; } set { this._backoffMultiplier = value; } }
        public List<string> NoRetryCode { get { return this._noRetryCode; } set { this._noRetryCode = value; } }
        public int RequestTimeout { get { return this._requestTimeout; } set { this._requestTimeout = value; } }
        public string UserAgent { get { return this._userAgent; } set { this._userAgent = value; } }
        public string CompressType { get { return this._compressType; } set { this._compressType = value; } }
        public int ConnectionTimeout { get { return this._connectionTimeout; } set { this._connectionTimeout = value; } }
        public int MaxRetries { get { return this._maxRetries; } set { this._maxRetries = value; } }

        public ClientConfig()
        {
        }

        /// <summary>
        /// Returns false at the first rule broken. Compression must equal the LZ4 constant exactly;
        /// the comparison is ordinal, so a differently cased value fails. The user agent must be
        /// non-empty. Connection count, request timeout, retry interval and connection timeout must
        /// be positive, while MaxRetries may be zero: MaxRetries 0 passes, but ConnectionTimeout 0
        /// fails.
        /// </summary>
        public static bool CheckClientConfig(ClientConfig config)
        {
            if (string.IsNullOrEmpty(config.CompressType) || config.CompressType != LogConsts.VALUE_HEADER_COMPRESSTYPE_LZ4 || string.IsNullOrEmpty(config.UserAgent))
            {
                return false;
            }
            // InitialDelaySeconds, BackoffMultiplier and NoRetryCode are not examined, so any
            // values for them pass.
            if (config.MaxConnections <= 0 || config.RequestTimeout <= 0 || config.RetryIntervalBase <= 0 || config.ConnectionTimeout <= 0 || config.MaxRetries < 0)
            {
                return false;
            }
            return true;
        }
    }
}
