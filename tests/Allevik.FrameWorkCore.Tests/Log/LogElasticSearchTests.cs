/*
 * Tests the Elasticsearch appender and AllevikElasticSearchClient. Entries written under a
 * LogConfigSwitch with BufferSize 1 land in a daily index reached through the loginfo alias. The
 * appender reads them back as text, and the client searches them with exact, prefix, range, paging
 * and "in" conditions. Writes reach the server asynchronously, so WaitFor polls a read until the
 * expected text appears or ten seconds pass. Transaction ids are "Es-" plus an upper-case GUID, so
 * each test finds only its own entries.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using Allevik.Framework.Core.StandardLib.Log;
using Allevik.Framework.Core.StandardLib.Log.ElasticSearch;
using Allevik.Framework.Log.ElasticSearch.Models;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Log;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class LogElasticSearchTests
    {
        private const string Server = "http://127.0.0.1:9200";
        private const string ConnStr = "Server=" + Server + ";User=elastic;Password=changeme;ApiKeyAuth=false;EnableDebugMode=false";
        private const string Config = "<logConfiguration Level=\"INFO\" WriteDatabase=\"true\" DBType=\"elasticsearch\" AppenderType=\"AllevikLog4NetESAppender\" ConnStr=\"" + ConnStr + "\" BufferSize=\"1\" MaxThread=\"1\" />";

        public LogElasticSearchTests(HostFixture fixture)
        {
        }

        /// <summary>
        /// Returns the last value read even on timeout, so the caller's assertion shows what was
        /// actually there. A null read counts as empty text.
        /// </summary>
        private static string WaitFor(Func<string> read, string expected)
        {
            var watch = Stopwatch.StartNew();
            string value;
            while (!(value = read() ?? "").Contains(expected) && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(200);
            }
            return value;
        }

        [Fact]
        public void Entries_GoToDailyIndexWithAlias_AndReadBackAsText()
        {
            string id = "Es-" + Guid.NewGuid().ToString().ToUpper();
            using (new LogConfigSwitch(Config))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("first es entry");
                LogEx.LogInfo("second es entry");
                LogConfigSwitch.Flush();
                var appender = LogConfigSwitch.Appender<AllevikLog4NetESAppender>("log_info_db");

                // readTextLog joins the entries for the id with newlines, in write order.
                string text = WaitFor(() => appender.readTextLog(id), "second es entry");
                Assert.Equal("first es entry" + Environment.NewLine + "second es entry", text);
            }
            using (var http = new HttpClient())
            {
                string aliases = http.GetStringAsync(Server + "/_alias/loginfo").Result;
                // The loginfo alias must list today's index, named "loginfo_" plus the date as
                // yyMMdd.
                Assert.Contains("\"loginfo_" + DateTime.Now.ToString("yyMMdd") + "\"", aliases);
            }
        }

        [Fact]
        public void GetDatas_TermWildcardRangeAndPaging()
        {
            string id = "Es-" + Guid.NewGuid().ToString().ToUpper();
            // Set one minute back so that the range condition includes the entries written next.
            DateTime start = DateTime.Now.AddMinutes(-1);
            using (new LogConfigSwitch(Config))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("Marker-a one");
                LogEx.LogInfo("Marker-b two");
                LogEx.LogInfo("other three");
                LogConfigSwitch.Flush();
                // Waits for the last of the three entries so all of them are searchable before
                // querying.
                WaitFor(() => LogConfigSwitch.Appender<AllevikLog4NetESAppender>("log_info_db").readTextLog(id), "other three");
            }
            var client = new AllevikElasticSearchClient(ESConnectionOption.GetOption(ConnStr));
            Func<int, SearchParameters> search = page =>
            {
                var parameters = new SearchParameters { PageInfo = new PageInfo { CurrentPage = page, PageSize = 1 } };
                parameters.QueryModel.Items.Add(new ConditionItem { Field = "TRANSACTION_ID", Method = QueryMethod.Equal, Value = id });
                // The prefix is given as "MARKER" while the entries start with "Marker", and two
                // of the three entries match it.
                parameters.QueryModel.Items.Add(new ConditionItem { Field = "CONTENT", Method = QueryMethod.StartsWith, Value = "MARKER" });
                parameters.QueryModel.Items.Add(new ConditionItem { Field = "CREATED_DATE", Method = QueryMethod.GreaterThanOrEqual, Value = start });
                return parameters;
            };

            var first = search(1);
            // Only the first call's parameters are kept, because GetDatas writes TotalCount into
            // the PageInfo it was given.
            var page1 = client.GetDatas<log_info>("loginfo", first).Result;
            var page2 = client.GetDatas<log_info>("loginfo", search(2)).Result;
            var page3 = client.GetDatas<log_info>("loginfo", search(3)).Result;

            Assert.Equal(2, first.PageInfo.TotalCount);
            Assert.Single(page1);
            Assert.Single(page2);
            // Page 3 at size one is past the two matches, so it comes back empty.
            Assert.Empty(page3);
            Assert.NotEqual(page1[0].CONTENT, page2[0].CONTENT);
            Assert.All(new[] { page1[0], page2[0] }, x => Assert.StartsWith("Marker", x.CONTENT));

            Func<DateTime, SearchParameters> dateOnly = after =>
            {
                var parameters = new SearchParameters();
                parameters.QueryModel.Items.Add(new ConditionItem { Field = "CREATED_DATE", Method = QueryMethod.GreaterThan, Value = after });
                return parameters;
            };
            var inOne = new SearchParameters();
            // StdIn with the single id matches all three entries, whatever their content.
            inOne.QueryModel.Items.Add(new ConditionItem { Field = "TRANSACTION_ID", Method = QueryMethod.StdIn, Value = id });
            Assert.Equal(3, client.GetDatas<log_info>("loginfo", inOne).Result.Count);

            // A lower bound one day ahead matches nothing. Using start as the bound returns at
            // least the entries just written.
            Assert.Empty(client.GetDatas<log_info>("loginfo", dateOnly(DateTime.Now.AddDays(1))).Result);
            Assert.NotEmpty(client.GetDatas<log_info>("loginfo", dateOnly(start)).Result);
        }
    }
}
