/*
 * Runs LogClient.PutLogs against an in-process LogService on a free loopback port that accepts key
 * "ak" with secret "sk". Each test then reads the service's Records and RequestCount to see what
 * arrived. The tests cover typed fields surviving the round trip, a wrong secret coming back as a
 * 403 after one request, a rejected config, and limits that throw before sending.
 */
using System.Collections.Generic;
using Evralix.LTS.LOG;
using Evralix.LTS.LOG.Data;
using Evralix.LTS.LOG.Response;
using Evralix.LTS.LOG.Utilities;
using LogServiceStub;
using Xunit;

namespace Evralix.LTS.LOG.Tests
{
    public class PutLogsTests
    {
        /// <summary>
        /// Each item gets one content field and a "host" label built from its timestamp, so a label
        /// shows which item a record came from.
        /// </summary>
        private static LogItem Item(long timeStamp, string message, string contentKey, object contentValue)
        {
            LogItem logItem = new LogItem { TimeStamp = timeStamp, OriMsg = message };
            logItem.PushBackContents(contentKey, contentValue);
            logItem.PushBackLabels("host", "web-" + timeStamp);
            return logItem;
        }

        [Fact]
        public void PutLogsDeliversEveryItemWithTypedFields()
        {
            using (LogService service = new LogService(0, "ak", "sk"))
            {
                LogClient client = new LogClient("http://127.0.0.1:" + service.Port, "ak", "sk");
                // The int 12345 is expected back as 12345L because ToAnyValue sends it as
                // IntValue; Assert.Equal on object needs the exact boxed type.
                LogItem first = Item(1700000000000000001, "first", "count", 12345);
                first.PushBackContents("ratio", 3.5);
                first.PushBackContents("ok", true);
                first.PushBackContents("text", "invalid operation");
                List<LogItem> items = new List<LogItem> { first, Item(1700000000000000002, "second", "when", new System.DateTime(2024, 1, 2)) };

                PutLogsResponse response = client.PutLogs("project", "unit", items);

                Assert.Equal("200", response.StatusCode);
                Assert.Equal("accepted 2 records", response.Message);
                // Both items go in one request and LogsData keeps their order, so Records[0] is
                // the first item.
                Assert.Equal(2, service.Records.Count);
                ReceivedRecord one = service.Records[0];
                Assert.Equal(("project", "unit", 1700000000000000001UL, "first"), (one.LogProject, one.LogUnit, one.TimeUnixNano, one.Body));
                Assert.Equal(12345L, one.Attributes["count"]);
                Assert.Equal(3.5, one.Attributes["ratio"]);
                Assert.Equal(true, one.Attributes["ok"]);
                Assert.Equal("invalid operation", one.Attributes["text"]);
                Assert.Equal("web-1700000000000000001", one.Labels["host"]);
                ReceivedRecord two = service.Records[1];
                Assert.Equal((1700000000000000002UL, "second"), (two.TimeUnixNano, two.Body));
                // DateTime has no typed branch, so its invariant-culture text is what arrives.
                Assert.Equal("01/02/2024 00:00:00", two.Attributes["when"]);
                Assert.Equal("web-1700000000000000002", two.Labels["host"]);
            }
        }

        [Fact]
        public void WrongSecretComesBackAsTheServiceRefusal()
        {
            using (LogService service = new LogService(0, "ak", "sk"))
            {
                // The key id matches but the secret does not, so the service's signature check
                // fails before it decodes anything.
                LogClient client = new LogClient("http://127.0.0.1:" + service.Port, "ak", "wrong");

                PutLogsResponse response = client.PutLogs("project", "unit", new List<LogItem> { Item(1, "m", "k", "v") });

                Assert.Equal(("403", "SignatureDoesNotMatch"), (response.StatusCode, response.Error));
                // 403 is one of the default NoRetryCode, so it is sent once.
                Assert.Equal(1, service.RequestCount);
                // Records stays empty because the service answers before decoding the body.
                Assert.Empty(service.Records);
            }
        }

        [Fact]
        public void InvalidClientConfigThrows()
        {
            // gzip fails the config check, so the constructor throws and port 1 is never
            // contacted.
            ClientConfig config = new ClientConfig { CompressType = "gzip" };

            Assert.Throws<LogException>(() => new LogClient("http://127.0.0.1:1", "ak", "sk", config));
        }

        [Fact]
        public void ItemsOverTheLimitsAreRefusedBeforeSending()
        {
            using (LogService service = new LogService(0, "ak", "sk"))
            {
                LogClient client = new LogClient("http://127.0.0.1:" + service.Port, "ak", "sk");
                List<LogItem> tooMany = new List<LogItem>();
                // The loop runs LIMIT_LOG_COUNT + 1 times, one item over the limit; with a limit
                // of N, it adds N + 1 items.
                for (int i = 0; i <= LogConsts.LIMIT_LOG_COUNT; i++)
                {
                    tooMany.Add(new LogItem());
                }
                // The item count is 1, but the message is exactly LIMIT_LOG_SIZE bytes, and
                // protobuf framing pushes the serialized size over the limit.
                List<LogItem> tooLarge = new List<LogItem> { new LogItem { OriMsg = new string('x', LogConsts.LIMIT_LOG_SIZE) } };

                Assert.Equal("LogCountExceeded", Assert.Throws<LogException>(() => client.PutLogs("project", "unit", tooMany)).ErrorCode);
                Assert.Equal("LogSizeExceeded", Assert.Throws<LogException>(() => client.PutLogs("project", "unit", tooLarge)).ErrorCode);
                // Zero requests confirms that both limits throw before DoHttpSync.
                Assert.Equal(0, service.RequestCount);
            }
        }
    }
}
