/*
 * Times ServiceClient's retries and timeout on both paths: DoHttpSync reached through LogClient,
 * and DoHttpAsync called directly. A wrong secret or missing headers make the service answer 403
 * on every attempt. A disposed service leaves a closed port that refuses connections, and a
 * listener that never accepts stands in for a server that does not answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Evralix.LTS.LOG;
using Evralix.LTS.LOG.Common.Communication;
using Evralix.LTS.LOG.Data;
using Evralix.LTS.LOG.Response;
using LogServiceStub;
using Xunit;

namespace Evralix.LTS.LOG.Tests
{
    public class ServiceClientTests
    {
        /// <summary>
        /// The program sends through LogClient, which takes DoHttpSync; DoHttpAsync is reached
        /// through ServiceClient alone.
        /// </summary>
        private static async Task<string> Send(bool async, ClientConfig config, int port)
        {
            string endpoint = "http://127.0.0.1:" + port;
            if (!async)
            {
                // The wrong secret makes every attempt a 403, and the empty list keeps the body
                // small.
                return new LogClient(endpoint, "ak", "wrong", config).PutLogs("project", "unit", new List<LogItem>()).StatusCode;
            }
            // The bare POST has no request id or date headers, so the service also answers 403.
            IResponse response = await new ServiceClient(config).DoHttpAsync(new HttpRequestMessage(HttpMethod.Post, endpoint));
            return response._StatusCode;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task RetriesWaitTheBackoffDelayAndStopAfterMaxRetries(bool async)
        {
            // Retries wait 0.2 s, then 0.6 s; a third retry would wait 1.8 s more.
            ClientConfig config = new ClientConfig { MaxRetries = 2, InitialDelaySeconds = 0.2, BackoffMultiplier = 3, NoRetryCode = new List<string>() };
            // Declared outside the using so that the same port, closed once the service is
            // disposed, can be dialed afterwards.
            int port;
            using (LogService service = new LogService(0, "ak", "sk"))
            {
                port = service.Port;
                Stopwatch refused = Stopwatch.StartNew();
                Assert.Equal("403", await Send(async, config, port));
                // The lower bound 0.8 is 0.2 + 0.6. The upper bound 2.5 stays under the 2.6 s that
                // a third retry would reach.
                Assert.InRange(refused.Elapsed.TotalSeconds, 0.8, 2.5);
                Assert.Equal(3, service.RequestCount);
            }
            // The port is closed now: the connection failure is rethrown after the last retry.
            Stopwatch closed = Stopwatch.StartNew();
            await Assert.ThrowsAsync<HttpRequestException>(() => Send(async, config, port));
            // The same range shows that connection failures are retried with the same delays as a
            // 403.
            Assert.InRange(closed.Elapsed.TotalSeconds, 0.8, 2.5);
        }

        [Fact]
        public async Task ServerThatNeverAnswersEndsInRequestTimeout()
        {
            // Started but never accepted: the OS queues the connection, yet no bytes come back, so
            // the request hangs until the client's timeout.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                string endpoint = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                LogClient client = new LogClient(endpoint, "ak", "sk", new ClientConfig { RequestTimeout = 500 });
                // Another client's settings leave the first one's timeout alone.
                new LogClient(endpoint, "ak", "sk", new ClientConfig { RequestTimeout = 600000 });

                Stopwatch watch = Stopwatch.StartNew();
                // PutLogs is synchronous, so it runs on Task.Run. WaitAsync bounds the test at 10
                // s, so a hang fails with TimeoutException instead of blocking.
                LogException e = await Assert.ThrowsAsync<LogException>(() => Task.Run(() => client.PutLogs("project", "unit", new List<LogItem>())).WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.Equal("RequestTimeout", e.ErrorCode);
                // 0.45 leaves a little timer slack below the 500 set as RequestTimeout.
                Assert.True(watch.Elapsed.TotalSeconds >= 0.45);
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
