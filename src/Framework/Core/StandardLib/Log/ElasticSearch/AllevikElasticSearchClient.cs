/*
 * Writes log records to Elasticsearch in bulk and reads them back with paged searches built from
 * the framework's dynamic query conditions. WriteData sends records through NEST's BulkAll. It
 * routes each of four known log record types to an index name that a per-type delegate registered
 * with SetFormatIndexByType may rewrite, then blocks until the bulk observer completes or fails.
 * Each time that rewritten name changes, the pair is queued on the instance, and after a
 * successful bulk WriteIndexAlias makes the base name an alias of the new concrete index. GetDatas
 * turns SearchParameters into a bool query with AND conditions, OR groups and a CREATED_DATE range
 * in the user's time zone. Clients are cached statically per connection string, and each call
 * picks one of up to MaxClient slots at random.
 */
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Elasticsearch.Net;
using Nest;
using Allevik.Framework.Log.ElasticSearch;
using Allevik.Framework.Log.ElasticSearch.Models;
using Allevik.FrameWorkCore.Log.LogBatchs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using Allevik.FrameWorkCore.WebUI;
using AllevikContexts = Allevik.Framework.AllevikContexts;
using static Allevik.FrameWorkCore.Log.LogEx;

namespace Allevik.Framework.Core.StandardLib.Log.ElasticSearch
{
    /// <summary>
    /// An instance holds only its connection option and its alias queue; clients, format delegates
    /// and the document casing flag are static and shared by every instance.
    /// </summary>
    public class AllevikElasticSearchClient
    {
        /// <summary>
        /// 重复重试获取程序写死10次
        /// 此处设置REPERT_RETRY_TIME在写死情况下最大的重试次数
        /// </summary>
        const int _RepertRetryTime = 10;

        /// <summary>
        /// Upper bound for the random client slot; it changes only through MaxClient, which keeps
        /// it within 1 to 10.
        /// </summary>
        private static int _MaxClient = 5;
        /// <summary>
        /// Runs after the static initializers, so it can overwrite the false default of
        /// IsLowercaseDocument. Only the value false, in any case since it is lowercased first,
        /// switches documents to lowercase field names; a missing config, element or attribute
        /// leaves the default.
        /// </summary>
        static AllevikElasticSearchClient()
        {
            var writeDatabase = AllevikFrameWorkCoreConfig.GetConfigXElement()?.Element("logConfiguration")?.Attribute("WriteDatabase")?.Value?.ToLower();
            if (!string.IsNullOrEmpty(writeDatabase))
            {
                if (writeDatabase == "false")
                {
                    IsLowercaseDocument = true;
                }
            }
        }

        /// <summary>
        /// key:Type
        /// Value:lastIndex
        /// </summary>
        private static readonly ConcurrentDictionary<Type, FormatIndexInfo> _FormatIndexCacheInfos = new ConcurrentDictionary<Type, FormatIndexInfo>();

        /// <summary>
        /// Per connection string, a fixed array of _RepertRetryTime slots filled lazily by
        /// GetLogServiceClient; only the first MaxClient slots are ever picked.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ElasticClient[]> _ElasticClients = new ConcurrentDictionary<string, ElasticClient[]>();

        /// <summary>
        /// Read by the field name inferrer when a client is created: true gives lowercase field
        /// names, false gives uppercase.
        /// </summary>
        public static bool IsLowercaseDocument { get; } = false;

        /// <summary>
        /// Same string that keys the static client cache, so instances whose options give the same
        /// string share cached clients.
        /// </summary>
        public string ConnectionString => Option.ToString();

        private ESConnectionOption Option { get; }

        /// <summary>
        /// Pending alias changes as (concrete index, base index name, time not to apply before);
        /// WriteChangeQueue fills it during bulk buffering and WriteIndexAlias drains it.
        /// </summary>
        private ConcurrentQueue<(string formatIndex, string index, DateTime time)> _ChangeQueue = new ConcurrentQueue<(string, string, DateTime)>();

        /// <summary>
        /// 避免死循环，需要进行存储
        /// </summary>
        private List<(string formatIndex, string index, DateTime time)> _WriteFails = new List<(string, string, DateTime)>();

        public AllevikElasticSearchClient(ESConnectionOption option)
        {
            Option = option;
        }

        /// <summary>
        /// Builds the option from its parts; isApiAuth selects API key authentication, where user
        /// and password are passed as the key id and the key.
        /// </summary>
        public AllevikElasticSearchClient(string server, string user, string password, bool isApiAuth = false) : this(new ESConnectionOption() { ApiKeyAuth = isApiAuth, User = user, Password = password, Server = server })
        {
        }

        /// <summary>
        /// The index name comes from the type name, lowercased with underscores removed, so
        /// log_request writes to logrequest.
        /// </summary>
        public bool WriteData<T>(params T[] logs) where T : class, new()
        {
            return WriteData(typeof(T).Name.ToLower().Replace("_", ""), logs);
        }

        public bool WriteData<T>(string indexName, params T[] logs) where T : class, new()
        {

            // Nothing is sent for a null or empty array, and it is reported the same way as a
            // failed write.
            if (logs == null || logs.Length == 0)
            {
                return false;
            }
            // Elasticsearch index names must be lowercase, and the format delegate receives this
            // lowercased name.
            indexName = indexName.ToLower();
            // BufferToBulk runs once per buffer of up to 500 records. Parallel bulk requests are
            // capped at MaxClient, and a rejected buffer is retried twice with 30 seconds between
            // tries.
            var result = GetLogServiceClient(Option).BulkAll(logs, allDescriptor => allDescriptor.BufferToBulk((bulkDescriptor, list) =>
            {
                foreach (var item in list)
                {
                    // The switch looks at the converted object, but the index name is looked up
                    // with the original item, so the format delegate used is the one registered
                    // for T.
                    var convertItem=LogBatchHelper.ConvertToDynamic(item);
                    switch (convertItem)
                    {
                        case log_request logrequest:
                            {
                                bulkDescriptor.Index<log_request>(bulkIndex => bulkIndex
                                        .Index(GetLastIndexName(indexName, item, WriteChangeQueue))
                                        .Document(logrequest));
                                break;
                            }

                        case log_wcf logwcf:
                            {
                                bulkDescriptor.Index<log_wcf>(bulkIndex => bulkIndex
                                        .Index(GetLastIndexName(indexName, item, WriteChangeQueue))
                                        .Document(logwcf));
                                break;
                            }

                        case log_business logbusiness:
                            {
                                bulkDescriptor.Index<log_business>(bulkIndex => bulkIndex
                                        .Index(GetLastIndexName(indexName, item, WriteChangeQueue))
                                        .Document(logbusiness));
                                break;
                            }
                        case log_info loginfo:
                            {
                                bulkDescriptor.Index<log_info>(bulkIndex => bulkIndex
                                        .Index(GetLastIndexName(indexName, item, WriteChangeQueue))
                                        .Document(loginfo));
                                break;
                            }

                        // Records of any other converted type are left out of the bulk request
                        // without any error.
                        default:
                            {
                                break;
                            }
                    }
                }
            }).MaxDegreeOfParallelism(MaxClient).BackOffTime(TimeSpan.FromSeconds(30)).BackOffRetries(2).Size(500));

            // Starts true so that completing without an error counts as success. onError replaces
            // it with the response's Success flag, which is null, and so false, for any exception
            // other than ElasticsearchClientException or for one with no response.
            bool? bulkAllResponse = true;
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            // BulkAll runs on background threads; this handle turns it into a blocking call and is
            // set by either onError or onCompleted.
            ManualResetEvent mWaitHandle = new ManualResetEvent(false);
            result.Subscribe(observer: new BulkAllObserver(onNext: (response) =>
            {
                // nothing to do
            }, onError: (exception) =>
            {
                AllevikContexts.Context.BootstrapLogger.LogError(exception, "ElasticSearch执行错误");
                bulkAllResponse = (exception as ElasticsearchClientException)?.Response?.Success;
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                mWaitHandle.Set();
            }, onCompleted: () =>
            {
                mWaitHandle.Set();
            }));

            //开始阻塞，执行完毕以后，进行写入别名操作
            mWaitHandle.WaitOne();
            // Alias changes queued during buffering are applied only after a successful bulk; the
            // returned task is not awaited, so true comes back without waiting for the alias
            // requests to finish.
            if (bulkAllResponse ?? false)
            {
                WriteIndexAlias();
                return true;
            }
            if (exceptionDispatchInfo != null)
            {
                // A failure is logged to the console here and not rethrown, so the caller sees
                // only false.
                LogConsoleError(exceptionDispatchInfo.SourceException.FullMessageAndStackTrace());
            }
            return false;
        }

        /// <summary>
        /// As side effects, PageInfo.TotalCount is overwritten, and ConvertToBoolQuery removes
        /// CREATED_DATE items from the caller's QueryModel, so reusing the same parameters drops
        /// the date filter.
        /// </summary>
        public async Task<List<T>> GetDatas<T>(string indexName, SearchParameters searchParameters) where T : class, new()
        {
            indexName = indexName.ToLower();
            // The request is built outside the try, so errors raised while building it, such as a
            // non-numeric range value, reach the caller.
            var result = GetLogServiceClient(Option).SearchAsync<T>(ConvertToBoolQuery<T>(indexName, searchParameters));
            try
            {
                // Awaiting the same task again returns its stored result. An invalid response
                // still sets TotalCount from its Total but yields an empty list.
                searchParameters.PageInfo.TotalCount = (int)(await result).Total;
                return (await result).IsValid ? (await result).Documents.ToList() : new List<T>();
            }
            catch (ElasticsearchClientException ex)
            {
                LogConsoleError(ex.FullMessageAndStackTrace());
            }
            return new List<T>();
        }

        public async Task<List<T>> GetDatas<T>(SearchRequest<T> searchRequest) where T : class, new()
        {
            try
            {
                // Runs a prebuilt request as it is: the index name is not lowercased here and no
                // paging info is updated.
                var result = await GetLogServiceClient(Option).SearchAsync<T>(searchRequest);
                return result.IsValid ? result.Documents.ToList() : new List<T>();
            }
            catch (ElasticsearchClientException ex)
            {
                LogConsoleError(ex.FullMessageAndStackTrace());
            }
            return new List<T>();
        }

        /// <summary>
        /// 将searchParameters转化为BoolQuery的SearchRequest
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <param name="searchParameters"></param>
        /// <returns></returns>
        private SearchRequest<T> ConvertToBoolQuery<T>(string indexName, SearchParameters searchParameters) where T : class, new()
        {
            SearchRequest<T> searchRequest = new SearchRequest<T>(indexName);
            // Paging is 1-based: page 3 with size 20 gives From 40 and Size 20, and page 1 gives
            // From 0.
            searchRequest.From = (searchParameters.PageInfo.CurrentPage - 1) * searchParameters.PageInfo.PageSize;
            searchRequest.Size = searchParameters.PageInfo.PageSize;
            // CREATED_DATE conditions, matched case-insensitively, are taken out of the item list
            // and handled below as a single date range query.
            var mDateItems = searchParameters.QueryModel.Items.Where(x => x.Field.Equals("CREATED_DATE",StringComparison.InvariantCultureIgnoreCase)).ToList();
            foreach (var item in mDateItems)
            {
                searchParameters.QueryModel.Items.Remove(item);
            }
            BoolQuery boolQuery = new BoolQuery();
            // With no conditions at all, the request is returned here with no query, so every
            // document matches.
            if (searchParameters.QueryModel?.Items.Count == 0 && mDateItems.Count == 0)
            {
                return searchRequest;
            }
            // Items with no OrGroup each become one condition; conditions that convert to null
            // because their method is not handled are dropped.
            var mQueryContainer = searchParameters.QueryModel?.Items.GroupBy(item => item.OrGroup).Where(item => string.IsNullOrEmpty(item.Key))
                                                 .SelectMany(item => item.Select(x => ConvertToQueryContainer(x))).Where(item => item != null).ToList();
            // Items sharing an OrGroup key become one bool query of Should clauses, so matching
            // any one of them is enough; each group then joins the AND list.
            var mOrGroupCondition = searchParameters.QueryModel?.Items.GroupBy(item => item.OrGroup).Where(item => !string.IsNullOrEmpty(item.Key))
                                                .Select(itemGroup => (QueryContainer)new BoolQuery { Should = itemGroup.Select(x => ConvertToQueryContainer(x)).ToList() }).Where(item => item != null).ToArray();
            if (mOrGroupCondition.Length > 0)
            {
                mQueryContainer.AddRange(mOrGroupCondition);
            }
            DateRangeQuery mCreateDateQuery = null;

            // Date bounds are read in the current user's time zone, falling back to the server's
            // local zone.
            var timeZone = Allevik.FrameWorkCore.UserSession.UserContext.GetCurrentUserTimeZoneInfo();
            if (timeZone == null) timeZone = TimeZoneInfo.Local;
            // Creates the range query on first use with the first date item's field, then applies
            // the bound. It stays null when no date item has both a parseable value and a
            // supported method.
            Action<Action> SetCreatDateRangeQueryTimeZone = (action) =>
             {
                 if (mCreateDateQuery == null)
                 {
                     mCreateDateQuery = new DateRangeQuery()
                     {
                         Field = mDateItems.First().Field,
                         TimeZone = timeZone.ToTimeZoneString()
                     };
                 }
                 action.Invoke();
             };

            foreach (var item in mDateItems)
            {
                // Values that do not parse as dates and methods other than the four comparisons
                // are skipped; two items with the same method leave the later bound in place.
                if (DateTime.TryParse($"{item.Value}", out var mTime))
                {
                    switch (item.Method)
                    {
                        case QueryMethod.LessThan:
                            SetCreatDateRangeQueryTimeZone(() => { mCreateDateQuery.LessThan = mTime; });
                            break;
                        case QueryMethod.GreaterThan:
                            SetCreatDateRangeQueryTimeZone(() => { mCreateDateQuery.GreaterThan = mTime; });
                            break;
                        case QueryMethod.LessThanOrEqual:
                            SetCreatDateRangeQueryTimeZone(() => { mCreateDateQuery.LessThanOrEqualTo = mTime; });
                            break;
                        case QueryMethod.GreaterThanOrEqual:
                            SetCreatDateRangeQueryTimeZone(() => { mCreateDateQuery.GreaterThanOrEqualTo = mTime; });
                            break;
                    }
                }
            }
            // Every collected condition must match; when there are only date items this list is
            // empty and the range query alone filters.
            boolQuery.Must = mQueryContainer;

            searchRequest.Query = boolQuery;
            if (mCreateDateQuery != null)
            {
                // NEST's & operator merges both into one bool query that requires both parts.
                searchRequest.Query = boolQuery & mCreateDateQuery;
            }
            return searchRequest;
        }

        /// <summary>
        /// 将ConditionItem转化为QueryContainer
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private QueryContainer ConvertToQueryContainer(ConditionItem item)
        {
            // Stays null for any method not handled below; the AND list in ConvertToBoolQuery
            // drops such results.
            QueryContainer mQuery = null;
            // Only the wildcard patterns use this lowercased value; term and terms queries use the
            // raw value.
            var mValue = FormatObjectValue(item.Value);
            switch (item.Method)
            {
                case QueryMethod.Equal:
                case QueryMethod.NotEqual:
                    mQuery = new TermQuery()
                    {
                        // 字符串字段按动态映射是分词的 text，精确匹配用其 keyword 子字段
                        Field = item.Value is string ? item.Field + ".keyword" : item.Field,
                        Value = item.Value
                    };
                    if (item.Method == QueryMethod.NotEqual)
                    {
                        mQuery = new BoolQuery { MustNot = new[] { mQuery } };
                    }
                    break;
                case QueryMethod.Contains:
                case QueryMethod.NotLike:
                    // Wildcards run on the field itself rather than its keyword subfield; for
                    // example, Contains with Abc searches for *abc*.
                    mQuery = new WildcardQuery()
                    {
                        Field = item.Field,
                        Value = $"*{mValue}*"
                    };
                    if (item.Method == QueryMethod.NotLike)
                    {
                        mQuery = new BoolQuery { MustNot = new[] { mQuery } };
                    }
                    break;
                case QueryMethod.StartsWith:
                    mQuery = new WildcardQuery()
                    {
                        Field = item.Field,
                        Value = $"{mValue}*"
                    };
                    break;
                case QueryMethod.EndsWith:
                    mQuery = new WildcardQuery()
                    {
                        Field = item.Field,
                        Value = $"*{mValue}"
                    };
                    break;
                case QueryMethod.StdIn:
                case QueryMethod.StdNotIn:
                    mQuery = getTermsQuery(item, mQuery, item.Value);
                    if (item.Method == QueryMethod.StdNotIn)
                    {
                        mQuery = new BoolQuery { MustNot = new[] { mQuery } };
                    }
                    break;
                case QueryMethod.LessThan:
                case QueryMethod.GreaterThan:
                case QueryMethod.LessThanOrEqual:
                case QueryMethod.GreaterThanOrEqual:
                    double? mNumber = Convert.ToDouble(item.Value);
                    var mNumericRangeQuery = new NumericRangeQuery()
                    {
                        Field = item.Field,
                    };
                    if (item.Method == QueryMethod.GreaterThan)
                    {
                        mNumericRangeQuery.GreaterThan = mNumber;
                    }
                    else if (item.Method == QueryMethod.GreaterThanOrEqual)
                    {
                        mNumericRangeQuery.GreaterThanOrEqualTo = mNumber;
                    }
                    else if (item.Method == QueryMethod.LessThan)
                    {
                        mNumericRangeQuery.LessThan = mNumber;
                    }
                    else if (item.Method == QueryMethod.LessThanOrEqual)
                    {
                        mNumericRangeQuery.LessThanOrEqualTo = mNumber;
                    }
                    mQuery = mNumericRangeQuery;
                    break;
            }
            return mQuery;
        }

        /// <summary>
        /// 将集合类型的值转化为TermsQuery
        /// </summary>
        /// <param name="item"></param>
        /// <param name="mQuery"></param>
        /// <param name="mValue"></param>
        /// <returns></returns>
        private QueryContainer getTermsQuery(ConditionItem item, QueryContainer mQuery, object mValue)
        {
            // A single string is one term (a string is also `IEnumerable`, so it is wrapped first).
            // A non-enumerable value returns `mQuery` unchanged (null here).
            if (mValue is string)
            {
                mValue = new[] { mValue };
            }
            // Every element is copied into a list, and if any element is a string the keyword
            // subfield is used, so [a, 1] queries Field.keyword; an empty collection gives a terms
            // query with no terms on the plain field.
            if (mValue as System.Collections.IEnumerable is System.Collections.IEnumerable set)
            {
                var valueList = new List<object>();
                foreach (var value in set)
                {
                    valueList.Add(value);
                }
                mQuery = new TermsQuery()
                {
                    Field = valueList.Any(x => x is string) ? item.Field + ".keyword" : item.Field,
                    Terms = valueList
                };
            }
            return mQuery;
        }

        /// <summary>
        /// 如果是字符串类型，则转化为小写
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private object FormatObjectValue(object item)
        {
            if (item is string strItem)
            {
                return $"{item}".ToLower();
            }
            return item;
        }

        /// <summary>
        /// Serves as the GetLastIndexName callback, which passes the concrete index first and the
        /// base name second; stamping the entry with the current time makes it due at once.
        /// </summary>
        private void WriteChangeQueue(string formatIndex, string index)
        {
            _ChangeQueue.Enqueue((formatIndex, index, DateTime.Now));
        }

        private async Task<bool> WriteIndexAlias()
        {
            //先写入索引别名
            if (_ChangeQueue.Count > 0)
            {
                // The fail list belongs to the instance and is reused, so it is cleared before
                // each drain.
                _WriteFails.Clear();
                while (_ChangeQueue.TryDequeue(out var mChangeIndex))
                {
                    // Each entry carries a not-before time; a failed entry is pushed ten minutes
                    // ahead.
                    if (mChangeIndex.time <= DateTime.Now)
                    {
                        // PutAlias makes the base index name an alias of the concrete index, so
                        // searches on the base name can reach the newly created index.
                        var response = await GetLogServiceClient(Option).Indices.PutAliasAsync(mChangeIndex.formatIndex, mChangeIndex.index);
                        if (!response.IsValid)
                        {
                            _WriteFails.Add((mChangeIndex.formatIndex, mChangeIndex.index, DateTime.Now.AddMinutes(10)));
                            // Leaving the loop (not the method) lets the re-queue step below keep
                            // the failed entry and the not-yet-due ones.
                            break;
                        }
                    }
                    else
                    {
                        // Entries that are not yet due are set aside and not tried in this call.
                        _WriteFails.Add(mChangeIndex);
                    }
                }
                if (_WriteFails.Count > 0)
                {
                    // Set-aside entries go back in time order, behind anything still in the queue
                    // after a failure ended the loop.
                    foreach (var item in _WriteFails.OrderBy(x => x.time))
                    {
                        _ChangeQueue.Enqueue(item);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 最大查询链接数
        /// </summary>
        public static int MaxClient
        {
            get
            {
                return _MaxClient;
            }
            set
            {
                // The same bound keeps the random slot index inside the client array, which has
                // _RepertRetryTime slots.
                if (value < 1 || value > _RepertRetryTime)
                {
                    throw new ArgumentOutOfRangeException("MaxClient", C.R("值范围在1-10"));
                }
                _MaxClient = value;
            }
        }

        /// <summary>
        /// 设置格式化索引的方法，将索引替换为具体的索引名
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="format"></param>
        public static void SetFormatIndexByType<T>(Func<string, T, string> format)
        {
            // Passing null unregisters the delegate for the type.
            if (format == null)
            {
                _FormatIndexCacheInfos.TryRemove(typeof(T), out var value);
                return;
            }
            // TryAdd keeps an existing registration, so a second delegate for the same type is
            // ignored until null removes the first.
            _FormatIndexCacheInfos.TryAdd(typeof(T), new FormatIndexInfo { FormatDelegate = format });
        }

        private static string GetLastIndexName<T>(string indexName, T item, Action<string, string> CallBack = null)
        {
            // Lookup uses the caller's compile-time T, and the stored delegate must be usable as
            // Func<string, T, string>; otherwise the base name is returned unchanged.
            if (_FormatIndexCacheInfos.TryGetValue(typeof(T), out var mFormatInfo))
            {
                if (mFormatInfo.FormatDelegate is Func<string, T, string> Func)
                {
                    //格式化,获取到最后的索引名
                    var mCurrIndexName = Func.Invoke(indexName, item);
                    //不相等，进入{yyyyMMdd}的逻辑
                    if (!(indexName == mCurrIndexName) && mFormatInfo.LastIndex != mCurrIndexName)
                    {
                        // LastIndex is static per type and shared by all instances, so a change is
                        // reported once, to whichever instance sees it first. For example, names
                        // a, a, b give one callback for a and one for b, and a name equal to the
                        // base name never gives one.
                        mFormatInfo.LastIndex = mCurrIndexName;
                        if (CallBack != null)
                        {
                            CallBack(mCurrIndexName, indexName);
                        }
                    }
                    return mCurrIndexName;
                }
            }
            return indexName;
        }

        private static ElasticClient GetLogServiceClient(ESConnectionOption option)
        {
            string mKey = option.ToString();
            if (!_ElasticClients.TryGetValue(mKey, out var mElasticClients))
            {
                _ElasticClients.TryAdd(mKey, mElasticClients = new ElasticClient[_RepertRetryTime]);
            }
            //随机选取一个ElasticClient
            var mIndex = new Random(Guid.NewGuid().GetHashCode()).Next(MaxClient);
            // The slot index drawn above lies in [0, MaxClient), so raising MaxClient later
            // spreads calls over more slots, each filled on first use.
            var client = mElasticClients[mIndex];
            if (client == null)
            {
                // Field names are inferred in uppercase unless IsLowercaseDocument is set, so a
                // property Name maps to NAME; the default index applies only to requests that name
                // no index.
                var settings = new ConnectionSettings(new Uri(option.Server)).DefaultIndex("default")
                .DefaultFieldNameInferrer(filedName => IsLowercaseDocument ? filedName.ToLower() : filedName.ToUpper());
                if (option.ApiKeyAuth)
                {
                    settings = settings.ApiKeyAuthentication(option.User, option.Password);
                }
                else
                {
                    settings = settings.BasicAuthentication(option.User, option.Password);
                }
                if (option.EnableDebugMode)
                {
                    // Debug mode prints each call's request and response details to the console.
                    settings.EnableDebugMode((apiCallDetails) =>
                    {
                        LogConsoleInfo(apiCallDetails.DebugInformation);
                    });
                }
                client = mElasticClients[mIndex] = new ElasticClient(settings);
            }
            return client;
        }

        /// <summary>
        /// One is stored per type. The delegate is kept as a plain Delegate because the dictionary
        /// spans types, and LastIndex holds the last concrete name reported.
        /// </summary>
        private class FormatIndexInfo
        {
            public string LastIndex { get; set; }
            public Delegate FormatDelegate { get; set; }
        }
    }
}
