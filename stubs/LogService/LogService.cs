// Stand-in for the log service, which can't be had here. A small HTTP server on 127.0.0.1 that
// checks the request signature on its own, decodes the LZ4 compressed LogsData that
// LogClient.PutLogs sends, prints each record and answers the service's JSON reply.
// Settings: LTS_STUB_PORT (default 18080), LTS_ACCESS_KEY_ID and LTS_ACCESS_KEY (the key it accepts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using K4os.Compression.LZ4;
using OpenTelemetry.Proto.Logs.V1;

namespace LogServiceStub
{
    public class ReceivedRecord
    {
        public string LogProject { get; set; }
        public string LogUnit { get; set; }
        public ulong TimeUnixNano { get; set; }
        public string Body { get; set; }
        public Dictionary<string, object> Attributes { get; set; }
        public Dictionary<string, object> Labels { get; set; }
    }

    public class LogService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _accessKeyId;
        private readonly string _accessKey;
        private int _requestCount;

        public int Port { get; }
        public int RequestCount { get { return Volatile.Read(ref this._requestCount); } }
        public List<ReceivedRecord> Records { get; } = new List<ReceivedRecord>();

        /// <summary>
        /// Port 0 takes a free port of 127.0.0.1.
        /// </summary>
        public LogService(int port, string accessKeyId, string accessKey)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            this.Port = port;
            this._accessKeyId = accessKeyId;
            this._accessKey = accessKey;
            this._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this._listener.Start();
            Task.Run(this.Serve);
        }

        public static void Main()
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("LTS_STUB_PORT") ?? "18080");
            string accessKeyId = Environment.GetEnvironmentVariable("LTS_ACCESS_KEY_ID");
            string accessKey = Environment.GetEnvironmentVariable("LTS_ACCESS_KEY");
            if (accessKeyId == null || accessKey == null)
            {
                Console.Error.WriteLine("Set LTS_ACCESS_KEY_ID and LTS_ACCESS_KEY to the key id and secret to accept.");
                Environment.Exit(2);
            }
            using (new LogService(port, accessKeyId, accessKey))
            {
                Console.WriteLine("Log service stand-in listening on http://127.0.0.1:" + port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            this._listener.Close();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await this._listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // closed
                }
                Interlocked.Increment(ref this._requestCount);
                string reply;
                context.Response.StatusCode = this.Handle(context.Request, out reply);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(reply));
                context.Response.Close();
            }
        }

        private int Handle(HttpListenerRequest request, out string reply)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string requestId = request.Headers["evralix-eop-request-id"];
            string date = request.Headers["eop-date"];
            if (requestId == null || date == null || date.Length < 8
                || request.Headers["Eop-Authorization"] != this.Sign(body.ToArray(), requestId, date))
            {
                return LogService.Reply(403, "the signature does not fit the request", "SignatureDoesNotMatch", out reply);
            }
            string logProject, logUnit;
            LogsData logsData;
            try
            {
                JsonElement json = JsonDocument.Parse(body.ToArray()).RootElement;
                logProject = json.GetProperty("logProject").GetString();
                logUnit = json.GetProperty("logUnit").GetString();
                if (json.GetProperty("compressType").GetString() != "lz4")
                {
                    return LogService.Reply(400, "only lz4 is accepted", "InvalidCompressType", out reply);
                }
                byte[] raw = new byte[json.GetProperty("rawSize").GetInt32()];
                if (LZ4Codec.Decode(json.GetProperty("logs").GetBytesFromBase64(), raw) != raw.Length)
                {
                    return LogService.Reply(400, "the logs do not decompress to rawSize bytes", "InvalidBody", out reply);
                }
                logsData = LogsData.Parser.ParseFrom(raw);
            }
            catch (Exception e)
            {
                return LogService.Reply(400, e.Message, "InvalidBody", out reply);
            }
            int count = 0;
            foreach (ResourceLogs resourceLogs in logsData.ResourceLogs)
            {
                foreach (LogRecord logRecord in resourceLogs.ScopeLogs.SelectMany(scopeLogs => scopeLogs.LogRecords))
                {
                    ReceivedRecord record = new ReceivedRecord
                    {
                        LogProject = logProject,
                        LogUnit = logUnit,
                        TimeUnixNano = logRecord.TimeUnixNano,
                        Body = logRecord.Body == null ? null : logRecord.Body.StringValue,
                        Attributes = LogService.ToDictionary(logRecord.Attributes),
                        Labels = LogService.ToDictionary(resourceLogs.Resource == null ? new List<KeyValue>() : resourceLogs.Resource.Attributes)
                    };
                    lock (this.Records)
                    {
                        this.Records.Add(record);
                    }
                    Console.WriteLine("project:" + logProject + " unit:" + logUnit + " time:" + record.TimeUnixNano + " body:" + record.Body
                        + " attributes:{" + LogService.Format(record.Attributes) + "} labels:{" + LogService.Format(record.Labels) + "}");
                    count++;
                }
            }
            return LogService.Reply(200, "accepted " + count + " records", "", out reply);
        }

        /// <summary>
        /// The service's signature: HMAC-SHA256 keys derived from the secret over the date, the
        /// key id and the day, then over the signed headers and the SHA-256 of the body.
        /// </summary>
        private string Sign(byte[] body, string requestId, string date)
        {
            string bodyHash = Convert.ToHexString(SHA256.HashData(body)).ToLowerInvariant();
            string signingString = "evralix-eop-request-id:" + requestId + "\neop-date:" + date + "\n\n\n" + bodyHash;
            byte[] key = Encoding.UTF8.GetBytes(this._accessKey);
            foreach (string part in new[] { date, this._accessKeyId, date.Substring(0, 8), signingString })
            {
                key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(part));
            }
            return this._accessKeyId + " Headers=evralix-eop-request-id;eop-date Signature=" + Convert.ToBase64String(key);
        }

        private static Dictionary<string, object> ToDictionary(IEnumerable<KeyValue> keyValues)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValue keyValue in keyValues)
            {
                AnyValue value = keyValue.Value ?? new AnyValue();
                switch (value.ValueCase)
                {
                    case AnyValue.ValueOneofCase.StringValue: result[keyValue.Key] = value.StringValue; break;
                    case AnyValue.ValueOneofCase.BoolValue: result[keyValue.Key] = value.BoolValue; break;
                    case AnyValue.ValueOneofCase.IntValue: result[keyValue.Key] = value.IntValue; break;
                    case AnyValue.ValueOneofCase.DoubleValue: result[keyValue.Key] = value.DoubleValue; break;
                    default: result[keyValue.Key] = null; break;
                }
            }
            return result;
        }

        private static string Format(Dictionary<string, object> fields)
        {
            return string.Join(", ", fields.Select(field => field.Key + "=" + Convert.ToString(field.Value, CultureInfo.InvariantCulture)));
        }

        private static int Reply(int statusCode, string message, string error, out string reply)
        {
            if (statusCode != 200)
            {
                Console.WriteLine("answered " + statusCode + " " + error + ": " + message);
            }
            reply = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "statusCode", statusCode.ToString() },
                { "message", message },
                { "error", error }
            });
            return statusCode;
        }
    }
}
