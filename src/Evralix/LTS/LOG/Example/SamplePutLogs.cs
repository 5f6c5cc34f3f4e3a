/*
 * Builds ten log items, each with the same message, three content fields holding a string, an
 * integer and a double, and one label. It then sends the whole list ten times through
 * LogClient.PutLogs and prints each reply. Connection settings come from environment variables,
 * with literal text used when one is unset.
 */
using Evralix.LTS.LOG.Data;
using Evralix.LTS.LOG.Response;
using System;
using System.Collections.Generic;

namespace Evralix.LTS.LOG.Example
{
    class SamplePutLogs
    {
        static public void Main()
        {
            string endpoint = Environment.GetEnvironmentVariable("LTS_ENDPOINT") ?? "your endpoint";
            string accessKeyId = Environment.GetEnvironmentVariable("LTS_ACCESS_KEY_ID") ?? "your accessKey";
            string accessKey = Environment.GetEnvironmentVariable("LTS_ACCESS_KEY") ?? "your secretKey";
            string logProject = Environment.GetEnvironmentVariable("LTS_LOG_PROJECT") ?? "your logProject";
            string logUnit = Environment.GetEnvironmentVariable("LTS_LOG_UNIT") ?? "your logUnit";

            List<LogItem> logGroup = new List<LogItem>();
            for (int j = 1; j <= 10; j++)
            {
                LogItem logItem = new LogItem();
                logItem.OriMsg = ".NET SDK";
                logItem.PushBackContents("error_string", "invalid operation");
                logItem.PushBackContents("content.Int", 12345);
                logItem.PushBackContents("content_double", 3.1415926);
                logItem.PushBackLabels("user_tag", "string");

                logGroup.Add(logItem);
            }

            try
            {
                var client = new LogClient(endpoint, accessKeyId, accessKey);

                // The same list goes out on each pass, so the items keep the timestamps set when
                // they were built.
                for (int k = 0; k < 10; k++)
                {
                    PutLogsResponse response = client.PutLogs(logProject, logUnit, logGroup);
                    // The index is written without a line break, so output reads like "0Response:
                    // ...".
                    Console.Write(k);
                    response.Print();
                }
            }
            catch (LogException e)
            {
                e.Print();
            }
            catch (Exception e)
            {
                // Any exception ends the send loop early. The LogException handler must stay
                // first, since C# rejects a catch that an earlier one already covers.
                Console.WriteLine(e);
            }
        }
    }
}
