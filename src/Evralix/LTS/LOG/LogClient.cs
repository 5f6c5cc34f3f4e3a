/*
 * Builds an OpenTelemetry LogsData message from LogItems, LZ4 compresses it and posts it, signed,
 * to the endpoint's putLogs path, then turns the reply into a PutLogsResponse. The constructor
 * checks the config first and only then stores the credentials and builds the ServiceClient, which
 * PutLogs later uses through DoHttpSync. The count and size limits are checked before anything is
 * sent, so an oversized call throws LogException and makes no request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using Evralix.LTS.LOG.Common.Communication;
using Evralix.LTS.LOG.Data;
using Evralix.LTS.LOG.Response;
using Evralix.LTS.LOG.Utilities;
using Google.Protobuf;
using K4os.Compression.LZ4;
using Newtonsoft.Json;
using OpenTelemetry.Proto.Logs.V1;

namespace Evralix.LTS.LOG
{
    /// <summary>
    /// Uploads LogItems to a log project and unit; every request is sent by one ServiceClient
    /// built from the ClientConfig.
    /// </summary>
    public class LogClient
    {
        private string _endpoint;
        private string _accessKeyId;
        private string _accessKey;
        /// <summary>
        /// Kept so that PutLogs can read CompressType and UserAgent on each call.
        /// </summary>
        private ClientConfig _config;
        private ServiceClient _serviceClient;

        /// <summary>
        /// The default ClientConfig goes through the same CheckClientConfig test as a config passed
        /// in.
        /// </summary>
        public LogClient(string endpoint, string accessKeyId, string accessKey) : this(endpoint, accessKeyId, accessKey, new ClientConfig())
        {
        }

        public LogClient(string endpoint, string accessKeyId, string accessKey, ClientConfig config)
        {
            // The check runs before any field is set, so an invalid config leaves no usable
            // client; the tests expect CompressType "gzip" to throw here.
            if (!ClientConfig.CheckClientConfig(config))
            {
                throw new LogException("InvalidClientConfig", "the client config is invalid");
            }
            this._endpoint = endpoint;
            this._accessKeyId = accessKeyId;
            this._accessKey = accessKey;
            this._config = config;
            this._serviceClient = new ServiceClient(config);
        }

        /// <summary>
        /// Each LogItem becomes one LogRecord: contents as its attributes, labels as the attributes
        /// of its Resource. The LogsData is LZ4 compressed, and since GetSign signs a string, it
        /// travels as Base64 in a JSON body with the project, the unit and the compression.
        /// </summary>
        public PutLogsResponse PutLogs(string logProject, string logUnit, List<LogItem> logItems)
        {
            // The limit is strict, so exactly LIMIT_LOG_COUNT items pass. An empty list also
            // passes and is sent as an empty LogsData.
            if (logItems.Count > LogConsts.LIMIT_LOG_COUNT)
            {
                throw new LogException("LogCountExceeded", "more than " + LogConsts.LIMIT_LOG_COUNT + " log items");
            }
            LogsData logsData = new LogsData();
            foreach (LogItem logItem in logItems)
            {
                LogRecord logRecord = new LogRecord();
                // No unit conversion is done here, so TimeStamp must already be nanoseconds since
                // the Unix epoch; the test's 1700000000000000001 comes back unchanged.
                logRecord.TimeUnixNano = (ulong)logItem.TimeStamp;
                logRecord.Body = new AnyValue { StringValue = logItem.OriMsg };
                logRecord.Attributes.Add(LogClient.ToKeyValues(logItem.Contents));
                // Each item gets its own ScopeLogs and ResourceLogs. Labels therefore stay per
                // item: two items with equal labels still produce two Resources.
                ScopeLogs scopeLogs = new ScopeLogs();
                scopeLogs.LogRecords.Add(logRecord);
                ResourceLogs resourceLogs = new ResourceLogs { Resource = new Resource() };
                resourceLogs.Resource.Attributes.Add(LogClient.ToKeyValues(logItem.Labels));
                resourceLogs.ScopeLogs.Add(scopeLogs);
                logsData.ResourceLogs.Add(resourceLogs);
            }
            byte[] rawBody = logsData.ToByteArray();
            // The size is measured on the uncompressed protobuf, which includes field tags and
            // length prefixes, so the message text alone may be under the limit while this is over
            // it.
            if (rawBody.Length > LogConsts.LIMIT_LOG_SIZE)
            {
                throw new LogException("LogSizeExceeded", "the logs take more than " + LogConsts.LIMIT_LOG_SIZE + " bytes");
            }
            // MaximumOutputSize leaves room for input that does not compress. Only the first
            // compressedLength bytes are encoded below.
            byte[] compressed = new byte[LZ4Codec.MaximumOutputSize(rawBody.Length)];
            int compressedLength = LZ4Codec.Encode(rawBody, 0, rawBody.Length, compressed, 0, compressed.Length);
            // An LZ4 block does not record its original length, so rawSize carries it for the
            // receiver to size its decode buffer.
            string body = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "logProject", logProject },
                { "logUnit", logUnit },
                { "compressType", this._config.CompressType },
                { "rawSize", rawBody.Length },
                { "logs", Convert.ToBase64String(compressed, 0, compressedLength) }
            });

            string requestId = Guid.NewGuid().ToString();
            // One instant serves both the eop-date header and GetSign. Two separate clock reads
            // could fall on different seconds and make the signature fail to match.
            DateTime nowTime = DateTime.UtcNow;
            // TrimEnd keeps an endpoint that ends in '/' from producing "//putLogs".
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, this._endpoint.TrimEnd('/') + "/putLogs");
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            request.Headers.TryAddWithoutValidation("User-Agent", this._config.UserAgent);
            request.Headers.TryAddWithoutValidation("evralix-eop-request-id", requestId);
            request.Headers.TryAddWithoutValidation("eop-date", Utils.FormatNowTime(nowTime, "yyyyMMddTHHmmssZ"));
            // The signed string is the exact body placed in StringContent, so the body must not
            // change after this line.
            request.Headers.TryAddWithoutValidation("Eop-Authorization", Utils.GetSign(body, requestId, this._accessKeyId, this._accessKey, nowTime));

            IResponse response = this._serviceClient.DoHttpSync(request);
            PutResponse putResponse = null;
            try
            {
                // A reply that is not JSON, such as an error page, is swallowed here and falls
                // through to the raw-status branch below.
                putResponse = JsonConvert.DeserializeObject<PutResponse>(response._Body);
            }
            catch (JsonException)
            {
            }
            if (putResponse == null || putResponse.StatusCode == null)
            {
                // Without a service statusCode, the HTTP status and raw body are returned as
                // status and message, and the error is null.
                return new PutLogsResponse(response._StatusCode, response._Body, null);
            }
            return new PutLogsResponse(putResponse.StatusCode, putResponse.Message, putResponse.Error);
        }

        /// <summary>
        /// The iterator is lazy and runs when Attributes.Add enumerates it; a null dictionary
        /// throws at that point. Pairs follow the dictionary's enumeration order.
        /// </summary>
        private static IEnumerable<KeyValue> ToKeyValues(Dictionary<string, object> fields)
        {
            foreach (KeyValuePair<string, object> field in fields)
            {
                yield return new KeyValue { Key = field.Key, Value = LogClient.ToAnyValue(field.Value) };
            }
        }

        /// <summary>
        /// Strings, whole numbers, doubles and bools keep their type; anything else is sent as its
        /// text.
        /// </summary>
        private static AnyValue ToAnyValue(object value)
        {
            // A null value matches no type pattern and reaches default, where Convert.ToString
            // gives an empty string.
            switch (value)
            {
                case string stringValue:
                    return new AnyValue { StringValue = stringValue };
                case bool boolValue:
                    return new AnyValue { BoolValue = boolValue };
                case double doubleValue:
                    return new AnyValue { DoubleValue = doubleValue };
                case float floatValue:
                    // A float is widened to double, so a value such as 0.1f arrives as
                    // 0.100000001490116.
                    return new AnyValue { DoubleValue = floatValue };
                case int _:
                case long _:
                case short _:
                case sbyte _:
                case byte _:
                case ushort _:
                case uint _:
                    // Every listed type fits in a long. ulong, decimal and char are not listed, so
                    // they are sent as text; for example, DateTime 2024-01-02 becomes "01/02/2024
                    // 00:00:00".
                    return new AnyValue { IntValue = Convert.ToInt64(value) };
                default:
                    return new AnyValue { StringValue = Convert.ToString(value, CultureInfo.InvariantCulture) };
            }
        }
    }
}
