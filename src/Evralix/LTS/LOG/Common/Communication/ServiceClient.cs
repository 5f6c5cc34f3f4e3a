/*
 * Sends HTTP requests for the logging client, with retries and exponential backoff. The
 * constructor calls Create, which builds an HttpClient from the config and also copies the retry
 * settings into the private fields that DoHttpSync and DoHttpAsync read. Both send methods run the
 * same loop. A success status returns at once. A non-success status is retried unless its code is
 * in the no-retry list or the attempts are used up. A timeout becomes a LogException with no
 * retry. Each retry sends a copy made by CloneRequest.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evralix.LTS.LOG.Response;
using System.Net.Http;

namespace Evralix.LTS.LOG.Common.Communication
{
    class ServiceClient
    {
        /// <summary>
        /// Highest retry count: a request is sent up to _maxRetries + 1 times, so a value of 2
        /// means three attempts.
        /// </summary>
        private int _maxRetries;
        private double _initialDelaySeconds;
        private double _backoffMultiplier;
        private List<string> _noRetryCode;
        /// <summary>
        /// Each ServiceClient keeps its own HttpClient, with the timeout and connections of its
        /// config.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Shared by all ServiceClient instances, to pick the jitter added to each backoff delay.
        /// </summary>
        private static readonly Random RandomGenerator = new Random();

        public int MaxRetries { get; set; }
        public double InitialDelaySeconds { get; set; }
        public double BackoffMultiplier { get; set; }
        public List<string> NoRetryCode { get; set; }
        public ServiceClient(ClientConfig config)
        {
            // The assert runs only in debug builds; in release a null config fails with a
            // NullReferenceException inside Create.
            System.Diagnostics.Debug.Assert(config != null);
            _httpClient = Create(config);
        }
        /// <summary>
        /// Besides returning a client, this overwrites the retry fields, so a later call changes
        /// this instance's retry behavior while _httpClient stays as it is.
        /// </summary>
        public HttpClient Create(ClientConfig config)
        {

            HttpClientHandler handler = new HttpClientHandler
            {
                MaxConnectionsPerServer = config.MaxConnections,
            };
            HttpClient httpClient = new HttpClient(handler);
            // RequestTimeout is read as milliseconds; when it is exceeded, HttpClient cancels the
            // send, and the TaskCanceledException catch turns that into a LogException.
            httpClient.Timeout = TimeSpan.FromMilliseconds(config.RequestTimeout);
            _maxRetries = config.MaxRetries;
            _initialDelaySeconds = config.InitialDelaySeconds;
            _backoffMultiplier = config.BackoffMultiplier;
            _noRetryCode = config.NoRetryCode;
            return httpClient;
        }

        /// <summary>
        /// Blocks the calling thread until it gets a response, a LogException for a timeout, or the
        /// last exception; non-success responses come back as an IResponse rather than as an
        /// exception.
        /// </summary>
        public IResponse DoHttpSync(HttpRequestMessage request)
        {
            int retryCount = 0;
            // With _maxRetries 2, attempts run at retryCount 0, 1 and 2; at 2 any non-success
            // response is returned and any exception is rethrown, so every pass ends in a return,
            // a throw or an increment.
            while (retryCount <= _maxRetries)
            {
                try
                {
                    if (retryCount > 0)
                    {
                        // HttpClient will not send the same HttpRequestMessage twice, so each
                        // retry sends a fresh copy.
                        request = ServiceClient.CloneRequest(request);
                    }
                    HttpResponseMessage response = _httpClient.SendAsync(request).GetAwaiter().GetResult();
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // The numeric code as text, so 503 becomes "503", matched against the no-retry
                    // list.
                    string statusCode = ((int)response.StatusCode).ToString();
                    if (response.IsSuccessStatusCode)
                    {
                        return new IResponse(response.IsSuccessStatusCode, statusCode, body);
                    }
                    // Status codes are compared by number, such as "404", as NoRetryCode holds them.
                    // A null list throws here, which lands in the general catch.
                    if (_noRetryCode.Contains(statusCode) || (retryCount >= _maxRetries))
                    {
                        return new IResponse(response.IsSuccessStatusCode, statusCode, body);
                    }
                    // The delay is in fractional seconds: with multiplier 2 and initial 0.5 the
                    // delays are 0.5, 1, 2 seconds.
                    double delay = Math.Pow(_backoffMultiplier, retryCount) * _initialDelaySeconds;
                    // Jitter adds up to 10% of the delay, with the upper bound exclusive.
                    delay = delay + RandomGenerator.NextDouble() * delay * 0.1;
                    Task.Delay(TimeSpan.FromSeconds(delay)).GetAwaiter().GetResult();
                    Console.WriteLine("retry:" + retryCount.ToString());
                    retryCount++;
                }
                catch (TaskCanceledException e)
                {
                    // A timeout is not retried; the code "-1" and the name "RequestTimeout" tell
                    // callers it was a timeout.
                    throw new LogException("-1", "RequestTimeout", "httpclient timeout", e);
                }
                catch (Exception ex)
                {
                    // Other errors, such as connection failures, retry with the same backoff as
                    // failed responses until the final attempt, where the exception is rethrown.
                    if (retryCount >= _maxRetries)
                    {
                        throw ex;
                    }
                    double delay = Math.Pow(_backoffMultiplier, retryCount) * _initialDelaySeconds;
                    delay = delay + RandomGenerator.NextDouble() * delay * 0.1;
                    Task.Delay(TimeSpan.FromSeconds(delay)).GetAwaiter().GetResult();
                    Console.WriteLine("retry:" + retryCount.ToString());
                    retryCount++;
                }
            }
            // Reached only if _maxRetries is negative, since the loop body then never runs.
            throw new InvalidOperationException("This line should never be reached.");
        }

        /// <summary>
        /// Same retry loop as DoHttpSync, but it awaits the send, the body read and the delay
        /// instead of blocking.
        /// </summary>
        public async Task<IResponse> DoHttpAsync(HttpRequestMessage request)
        {
            int retryCount = 0;
            while (retryCount <= _maxRetries)
            {
                try
                {
                    if (retryCount > 0)
                    {
                        request = ServiceClient.CloneRequest(request);
                    }
                    HttpResponseMessage response = await _httpClient.SendAsync(request);
                    string body = await response.Content.ReadAsStringAsync();
                    string statusCode = ((int)response.StatusCode).ToString();
                    if (response.IsSuccessStatusCode)
                    {
                        return new IResponse(response.IsSuccessStatusCode, statusCode, body);
                    }
                    if (_noRetryCode.Contains(statusCode) || (retryCount >= _maxRetries))
                    {
                        return new IResponse(response.IsSuccessStatusCode, statusCode, body);
                    }
                    double delay = Math.Pow(_backoffMultiplier, retryCount) * _initialDelaySeconds;
                    delay = delay + RandomGenerator.NextDouble() * delay * 0.1;
                    await Task.Delay(TimeSpan.FromSeconds(delay));
                    Console.WriteLine(retryCount);
                    retryCount++;
                }
                catch (TaskCanceledException e)
                {
                    throw new LogException("-1", "RequestTimeout", "httpclient timeout", e);
                }
                catch (Exception ex)
                {
                    if (retryCount >= _maxRetries)
                    {
                        throw ex;
                    }
                    double delay = Math.Pow(_backoffMultiplier, retryCount) * _initialDelaySeconds;
                    delay = delay + RandomGenerator.NextDouble() * delay * 0.1;
                    await Task.Delay(TimeSpan.FromSeconds(delay));
                    Console.WriteLine("retry:" + retryCount.ToString());
                    retryCount++;
                }
            }
            throw new InvalidOperationException("This line should never be reached.");
        }
        /// <summary>
        /// Copies the method, URI, version and request headers; the Content object itself is
        /// reused, so its content headers come along with it.
        /// </summary>
        public static HttpRequestMessage CloneRequest(HttpRequestMessage originalRequest)
        {
            // 创建新的 HttpRequestMessage 实例
            var clonedRequest = new HttpRequestMessage(originalRequest.Method, originalRequest.RequestUri);
            clonedRequest.Version = originalRequest.Version;
            // 复制请求的内容
            if (originalRequest.Content != null)
            {
                clonedRequest.Content = originalRequest.Content;
            }
            // 复制请求的标头
            foreach (var header in originalRequest.Headers)
            {
                foreach (var value in header.Value)
                {
                    // TryAddWithoutValidation copies each value as it is, so headers the original
                    // held are not rejected by format checks.
                    clonedRequest.Headers.TryAddWithoutValidation(header.Key, value);
                }
            }
            return clonedRequest;
        }
    }
}
