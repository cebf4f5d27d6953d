using System;
using Allevik.Framework.Core.StandardLib.Log.Ali;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Log;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class LogAliSlsTests
    {
        /// <summary>
        /// The endpoint followed by three more semicolon-separated parts. The same string
        /// configures the appender and the reading client.
        /// </summary>
        private const string ConnStr = "http://127.0.0.1:7999;testkey;testsecret;allevik-test";

        public LogAliSlsTests(HostFixture fixture)
        {
        }

        [Fact]
        public void Entries_PostedToStore_FoundByWrittenFields()
        {
            string id = Guid.NewGuid().ToString("N");
            // BufferSize 1 with one thread sends each entry without waiting to fill a batch.
            using (new LogConfigSwitch("<logConfiguration Level=\"INFO\" WriteDatabase=\"true\" DBType=\"sls\" AppenderType=\"AllevikLog4NetAliSLSAppender\" ConnStr=\"" + ConnStr + "\" BufferSize=\"1\" MaxThread=\"1\" />"))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("sls first");
                LogEx.LogInfo("sls second");
                LogEx.LogRequest("/api/orders", "{\"id\":1}", "ok");
            }

            var client = new AliLogClient(ConnStr);
            // Page 2 at page size 1 selects the second of the two matching info entries. GetLogs
            // writes the full match count into this PageInfo's TotalCount.
            var parameters = new SearchParameters { PageInfo = new PageInfo { CurrentPage = 2, PageSize = 1 } };
            parameters.QueryModel.Items.Add(new ConditionItem { Field = "TransactionId", Method = QueryMethod.Equal, Value = id });
            var logs = client.GetLogs<LogEntity>("loginfo", DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1), parameters).Result;

            // The request entry goes to the logrequest store, so only the two info entries match
            // in loginfo.
            Assert.Equal(2, parameters.PageInfo.TotalCount);
            var entry = Assert.Single(logs);
            Assert.Equal("sls second", entry.Content);
            Assert.Equal(id, entry.TransactionId);

            // The request's content object was stored as JSON text and is read back as an object.
            var requests = client.GetLogs<LogRequest>("logrequest", DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(1), new SearchParameters
            {
                PageInfo = new PageInfo { CurrentPage = 1, PageSize = 10 },
                QueryModel = { Items = { new ConditionItem { Field = "TransactionId", Method = QueryMethod.Equal, Value = id } } }
            }).Result;
            var request = Assert.Single(requests);
            Assert.Equal("/api/orders", request.Url);
            // The nested content comes back as an object whose Request and Response hold the
            // original strings.
            Assert.Equal("{\"id\":1}", request.Content.Request);
            Assert.Equal("ok", request.Content.Response);
        }

        [Theory]
        [InlineData("http://127.0.0.1:7999;")]
        [InlineData("http://127.0.0.1:7999;key;")]
        public void ConnectionStringWithoutThreeParts_Rejected(string connectionString)
        {
            // Each string lacks the parts after the endpoint, so GetOption throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => AliSLSConnectionOption.GetOption(connectionString));
        }
    }
}
