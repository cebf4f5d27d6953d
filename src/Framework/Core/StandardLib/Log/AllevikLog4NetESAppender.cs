/*
 * Sends log4net event batches to ElasticSearch and reads text log entries back by transaction id.
 * The client is built lazily on the first write from ConnectionString parsed by
 * ESConnectionOption.GetOption. At that point, per-type index formatters are registered that
 * append the entity's CreatedDate as a yyMMdd suffix to the index name. readTextLog returns null
 * until a write on this instance has created the client.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;
using Allevik.Framework.Core.StandardLib.Log.ElasticSearch;
using System;
using System.Linq;

namespace Allevik.Framework.Core.StandardLib.Log
{
    public class AllevikLog4NetESAppender : Allevik.FrameWorkCore.Log.AllevikLog4NetAppender
    {
        /// <summary>
        /// Null until WriteLogByType first runs; readTextLog depends on it being set.
        /// </summary>
        private Allevik.Framework.Core.StandardLib.Log.ElasticSearch.AllevikElasticSearchClient _ElasticSearchClient;

        /// <summary>
        /// Writes the batch's T entities under indexName and returns the client's result, or true
        /// when the batch holds no T.
        /// </summary>
        private bool WriteLogByType<T>(string indexName, log4net.Core.LoggingEvent[] events) where T : class, new()
        {
            if (_ElasticSearchClient == null)
            {
                // GetOption returns null when the connection string has fewer than three key=value
                // pairs.
                _ElasticSearchClient = new AllevikElasticSearchClient(ESConnectionOption.GetOption(base.ConnectionString));
                // These registrations are static on AllevikElasticSearchClient, so they apply
                // process-wide and are repeated by every appender instance that builds its own
                // client.
                AllevikElasticSearchClient.SetFormatIndexByType<LogRequest>((index, item) => string.Format("{0}_{1:yyMMdd}", index, item.CreatedDate));
                AllevikElasticSearchClient.SetFormatIndexByType<LogBusiness>((index, item) => string.Format("{0}_{1:yyMMdd}", index, item.CreatedDate));
                AllevikElasticSearchClient.SetFormatIndexByType<LogEntity>((index, item) => string.Format("{0}_{1:yyMMdd}", index, item.CreatedDate));
            }

            // Events whose MessageObject is null or not a T are skipped.
            var logEntities = events.Select(item => item.MessageObject as T).Where(item => item != null).ToArray();
            if (logEntities.Length == 0)
            {
                return true;
            }
            return this._ElasticSearchClient.WriteData(indexName, logEntities);
        }

        protected override void InsertDatabase(log4net.Core.LoggingEvent[] events)
        {
            if (events?.Length > 0)
            {
                var eventType = events[0].LoggerName;

                bool result;
                // The batch is routed by the first event's logger name; a name outside
                // AllevikLogType throws.
                switch ((AllevikLogType)Enum.Parse(typeof(AllevikLogType), eventType))
                {
                    case AllevikLogType.log_business:  //业务日志
                        result = WriteLogByType<LogBusiness>("logbusiness", events);
                        break;
                    case AllevikLogType.log_request:  //请求日志
                        result = WriteLogByType<LogRequest>("logrequest", events);
                        break;
                    default:
                        result = WriteLogByType<LogEntity>("loginfo", events);  //普通日志
                        break;
                }
                // A false result from the client becomes an exception so log4net sees the failure.
                if (!result)
                {
                    throw new Exception(C.R("向ElasticSearch写入日志失败!"));
                }
            }
        }

        /// <summary>
        /// Looks up the "loginfo" entries with the given transaction id and joins their CONTENT
        /// with new lines.
        /// </summary>
        public override string readTextLog(string transactionId)
        {
            if (this._ElasticSearchClient != null)
            {
                var searchRequest = new Nest.SearchRequest<Allevik.Framework.Log.ElasticSearch.Models.log_info>("loginfo");
                var querys = new System.Collections.Generic.List<Nest.QueryContainer>();
                // A term query on the keyword sub-field of TRANSACTION_ID, so only exact,
                // case-sensitive matches count.
                querys.Add(new Nest.TermQuery()
                {
                    Field = Nest.Infer.Field<Allevik.Framework.Log.ElasticSearch.Models.log_info>(x => Nest.SuffixExtensions.Suffix(x.TRANSACTION_ID, "keyword")),
                    Value = transactionId
                });
                searchRequest.Query = new Nest.BoolQuery()
                {
                    Must = querys.ToArray()
                };
                // At most 1000 hits come back; any further matches are left out of the text.
                searchRequest.Size = 1000;
                // Blocks on the search; returns the entries' text in time order, or empty when
                // nothing matches.
                var datas = this._ElasticSearchClient.GetDatas(searchRequest).Result;
                return string.Join(Environment.NewLine, datas.OrderBy(x => x.CREATED_DATE).Select(x => x.CONTENT));
            }
            // Reached when no write has yet created the client on this instance.
            return null;
        }

    }
}
