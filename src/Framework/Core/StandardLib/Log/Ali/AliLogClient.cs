/*
 * Writes objects to Aliyun Log Service stores and queries them back by time range and conditions.
 * Each object is flattened into upper-cased property names mapped to strings, with dates as
 * millisecond text and complex values as JSON; GetLogs reverses this by parsing those JSON fields
 * and deserializing into T. GetAliSqlWhere and ConvertMethodToSql build the query text, using
 * per-type index fields from SetSerachIndexFiled or the default list to choose field-scoped or
 * full-text terms. Service clients are cached statically per four-part connection string, and each
 * call picks one of up to MaxClient of them at random.
 */
using Aliyun.Api.LogService;
using Aliyun.Api.LogService.Domain.Log;
using Aliyun.Api.LogService.Infrastructure.Protocol;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Allevik.Framework.Core.StandardLib.Log.Ali
{
    /// <summary>
    /// 使用Ali日志服务器完成日统一存储和查询功能
    /// </summary>
    public class AliLogClient
    {
        /// <summary>
        /// 自定义的链接字符串
        /// </summary>
        protected string ConnectionString { get; }

        /// <summary>
        /// 默认提供的索引字段
        /// </summary>
        public static string[] Default_SerachIndexFiled { get; set; } = new[] { "CONTENT", "TRANSACTIONID", "TTID", "USERID" };

        /// <summary>
        /// 类型索引字段信息
        /// </summary>
        private static readonly ConcurrentDictionary<Type, string[]> _TypeSerachIndexFileds = new ConcurrentDictionary<Type, string[]>();

        /// <summary>
        /// 最大的连接数量
        /// </summary>
        private static int _MaxClient = 5;

        /// <summary>
        /// 用于访问日志的服务器客户端对象
        /// </summary>
        private static readonly ConcurrentDictionary<string, HttpLogServiceClient[]> _LogClients = new ConcurrentDictionary<string, HttpLogServiceClient[]>();

        /// <summary>
        /// 设置指定搜索字段的索引
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyExpression">指定搜索字段表达式</param>
        /// <exception cref="ArgumentException"></exception>
        public static void SetSerachIndexFiled<T>(Expression<Func<T, object>> propertyExpression)
        {

            var tmpFileds = default(string[]);
            if (propertyExpression != null)
            {
                var exp = propertyExpression.Body;
                // When the lambda returns object, a value-type member is wrapped in a boxing
                // Convert, as in x => x.Level for an int property, so that wrapper is removed
                // first.
                if (exp is UnaryExpression uExp && uExp.NodeType == ExpressionType.Convert)
                    exp = uExp.Operand;
                // A single member gives one name. Names are upper-cased to match the keys that
                // WriteLogs stores.
                if (exp is MemberExpression meExp)
                {
                    tmpFileds = new[] { meExp.Member.Name.ToUpper() };
                }
                else if (exp is NewExpression nExp)
                {
                    // An anonymous object lists several fields, so x => new { x.UserId, x.Ttid }
                    // gives USERID and TTID. Arguments that are not plain member accesses are
                    // dropped.
                    tmpFileds = nExp.Arguments.Where(item => item is MemberExpression).Select(item => ((MemberExpression)item).Member.Name.ToUpper()).ToArray();
                }
                else
                {
                    throw new ArgumentException("设置搜索索引字段失败！！");
                }
            }
            // A null expression, or an anonymous object with no member arguments, removes the
            // type's entry, and ConvertMethodToSql then falls back to Default_SerachIndexFiled.
            if (tmpFileds?.Count() > 0)
            {
                _TypeSerachIndexFileds[typeof(T)] = tmpFileds;
            }
            else
            {
                _TypeSerachIndexFileds.TryRemove(typeof(T), out var _);
            }
        }

        /// <summary>
        /// 获取或设置最大链接数量
        /// </summary>
        public static int MaxClient
        {
            get
            {
                return _MaxClient;
            }
            set
            {
                // The upper bound of 10 matches the ten cache slots that GetLogServiceClient
                // allocates per connection string.
                if (value < 1 || value > 10)
                {
                    throw new ArgumentOutOfRangeException(nameof(MaxClient), C.R("值范围在1-10"));
                }

                _MaxClient = value;
            }
        }

        /// <summary>
        /// 日志服务客户端对象
        /// </summary>
        /// <param name="connectionString">阿里云日志服务器链接字符串</param>
        public AliLogClient(string connectionString)
        {
            // The string is expected as endPoint;accessKey;accessSecret;projectName. It is only
            // parsed and validated when a client is first needed.
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// 日志服务客户端对象
        /// </summary>
        /// <param name="endPoint">阿里云日志服务器端点</param>
        /// <param name="accessKey">阿里云日志服务器通行证</param>
        /// <param name="accessSecret">阿里云日志服务器密钥</param>
        /// <param name="projectName">阿里云日志服务器要远程写入和写出的项目</param>
        public AliLogClient(string endPoint, string accessKey, string accessSecret, string projectName)
            : this($"{endPoint};{accessKey};{accessSecret};{projectName}")
        {
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <typeparam name="T">日志对象类型</typeparam>
        /// <param name="logs">日志对象</param>
        /// <returns>是否写入成功</returns>
        public Task<bool> WriteLogs<T>(params T[] logs)
        {
            // The store name is derived from the type name, so Log_Request becomes logrequest.
            return this.WriteLogs(typeof(T).Name.ToLower().Replace("_", ""), logs);
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <typeparam name="T">日志模型类型名称</typeparam>
        /// <param name="localStoreName">日志存储名称</param>
        /// <param name="logs">日志模型</param>
        /// <returns>是否写入成功</returns>
        public async Task<bool> WriteLogs<T>(string localStoreName, params T[] logs)
        {
            try
            {
                // The connection string is parsed here, so a malformed one ends in the catch below
                // and yields false rather than an exception.
                var mClient = GetLogServiceClient(this.ConnectionString);
                var mProperties = typeof(T).GetProperties();
                // A DateTime property named CreatedDate sets each entry's log time. Without it, or
                // when its value is not a DateTime, the current local time is used.
                var mTimeProperty = mProperties.FirstOrDefault(t => t.Name == "CreatedDate");
                var mLogItems = logs.Select(item =>
                {
                    // Null entries map to null and are filtered out after the Select, so they are
                    // skipped rather than written.
                    if (item == null) return null;
                    var mLogInfo = new LogInfo();
                    DateTimeOffset mLogDate = DateTime.Now;
                    if (mTimeProperty != null)
                    {
                        if (mTimeProperty.GetValue(item) is DateTime mDate)
                            mLogDate = mDate;
                    }
                    mLogInfo.Time = mLogDate;
                    // Keys are upper-cased property names. Two properties that differ only by case
                    // make ToDictionary throw, which ends in the outer catch.
                    mLogInfo.Contents = mProperties.ToDictionary(t => t.Name.ToUpper(), t =>
                    {
                        try
                        {
                            var tValue = t.GetValue(item);
                            if (tValue is DateTime tDate)
                                return $"{tDate:yyyy-MM-dd HH:mm:ss.fff}";

                            // Strings, enums and numbers have a non-Object type code and are
                            // written as plain text, with null as empty. Nullable<T> properties
                            // report Object and take the JSON branch.
                            if (Type.GetTypeCode(t.PropertyType) != TypeCode.Object)
                                return $"{tValue}";
  
                            // Other values are stored as JSON text, and GetLogs parses them back
                            // because their type code is Object. A getter that throws leaves that
                            // key empty.
                            return JsonConvert.JsonSerializer(tValue, false);
                        }
                        catch { return ""; }
                    });
                    return mLogInfo;
                }).Where(x => x != null).ToArray();
                var mRequest = new PostLogsRequest(localStoreName, new Aliyun.Api.LogService.Domain.Log.LogGroupInfo { Logs = mLogItems });
                var mResponse = await mClient.PostLogStoreLogsAsync(mRequest);
                // EnsureSuccess raises on an unsuccessful response. That, like any exception in
                // this method, is swallowed by the catch and reported only as false.
                mResponse.EnsureSuccess();

                return mResponse.IsSuccess;
            }
            catch { return false; }
        }

        /// <summary>
        /// 查询日志
        /// </summary>
        /// <typeparam name="T">日志模型类型名称</typeparam>
        /// <param name="localStoreName">日志存储名称</param>
        /// <param name="begin">查询起始时间</param>
        /// <param name="end">查询结束时间</param>
        /// <param name="searchParameters">查询参数集合</param>
        /// <returns></returns>
        public async Task<List<T>> GetLogs<T>(string localStoreName, DateTime begin, DateTime end, SearchParameters searchParameters) where T : class, new()
        {
            // Both times become Unix seconds. DateTimeOffset treats a DateTime whose Kind is not
            // Utc as local time.
            var mFromTime = (int)new DateTimeOffset(begin).ToUnixTimeSeconds();
            var mToTime = (int)new DateTimeOffset(end).ToUnixTimeSeconds();
            var mSql = GetAliSqlWhere<T>(searchParameters);

            var mRequest = new GetLogsRequest(localStoreName, mFromTime, mToTime)
            {
                Offset = 0,
                Line = 0,
            };
            if (!string.IsNullOrEmpty(mSql))
                mRequest.Query = $"{mSql}|SELECT count(1) AS PV";
            var mClient = GetLogServiceClient(this.ConnectionString);

            var mResponse = await mClient.GetLogsAsync(mRequest);
            // On failure, the server's message is logged through the root provider's
            // ILoggerFactory before EnsureSuccess is applied to the response.
            if (!mResponse.IsSuccess)
            {
                var mMessage = await mResponse.GetHttpResponseMessage().Content.ReadAsStringAsync();
                AllevikContexts.Context.RootServiceProvider.GetRequiredService<ILoggerFactory>()
                    .CreateLogger<AliLogClient>().LogError($"阿里云日志查询失败：{mMessage}");
            }
            var mResult = mResponse.EnsureSuccess().Result;
            searchParameters.PageInfo.TotalCount = (int)mResult.ProcessedRows;

            var mPageInfo = searchParameters.PageInfo;
            var mRealPageSize = mPageInfo.PageSize;
            // Each data request fetches at most 100 rows, so a larger page is gathered over
            // several requests.
            if (mRealPageSize > 100) mRealPageSize = 100;
            var mResult2 = new List<T>();
            // Object-typed properties were written as JSON text; they are read back as JSON.
            var mJsonNames = typeof(T).GetProperties().Where(p => Type.GetTypeCode(p.PropertyType) == TypeCode.Object).Select(p => p.Name.ToUpper()).ToList();
            var mPageOffSet = 0;
            // For example, if the page's skip count is 500 and PageSize is 250, requests go to
            // offsets 500, 600 and 700 for 100, 100 and 50 lines.
            while (mPageOffSet < mPageInfo.PageSize)
            {
                var _tmpPageSize = mPageInfo.PageSize - mPageOffSet;
                if (_tmpPageSize > mRealPageSize) _tmpPageSize = mRealPageSize;

                mRequest.Offset = mPageInfo.GetSkipCountByPageIndex() + mPageOffSet;

                mRequest.Line = _tmpPageSize;
                // This resets the query to the bare condition text, dropping the count statement
                // used by the first request.
                mRequest.Query = mSql ?? "";
                mResponse = await mClient.GetLogsAsync(mRequest);
                //判断请求是否执行成功，并得到GetLogsResult对象
                mResult = mResponse.EnsureSuccess().Result;
                // Entries become objects by re-serializing their key/value maps. Values of
                // Object-typed properties are parsed as JSON tokens, other values stay strings,
                // and a null result counts as an empty list.
                var tmpList = JsonConvert.DeserializeObject<List<T>>(JsonConvert.JsonSerializer(mResult.Logs.Select(log => log.ToDictionary(kv => kv.Key,
                    kv => mJsonNames.Contains(kv.Key) && !string.IsNullOrEmpty(kv.Value) ? Newtonsoft.Json.Linq.JToken.Parse(kv.Value) : (object)kv.Value)), false)) ?? new List<T>();
                mResult2 = mResult2.Concat(tmpList).ToList();
                // An empty batch ends the loop early; otherwise it runs until PageSize rows have
                // been requested.
                if (mResult.Count == 0) break;

                mPageOffSet += mRealPageSize;
            }
            return mResult2;
        }

        /// <summary>
        /// 获取Ali日志的查询条件
        /// </summary>
        /// <typeparam name="T">日志模型类型名称</typeparam>
        /// <param name="searchParameters">查询参数集合</param>
        /// <returns></returns>
        private string GetAliSqlWhere<T>(SearchParameters searchParameters)
        {
            var mSb = new System.Text.StringBuilder();
            var mProcOrGroups = new List<string>();
            // Ungrouped items are joined with and, in order. Items sharing an OrGroup are joined
            // with or inside parentheses at the group's first occurrence, so A, then B and C in
            // g1, gives A and (B or C).
            foreach (var conditionItem in searchParameters.QueryModel.Items)
            {
                if (!string.IsNullOrEmpty(conditionItem.OrGroup))
                {
                    // Later members of a group already emitted add nothing, because the whole
                    // group was written at its first item.
                    if (!mProcOrGroups.Contains(conditionItem.OrGroup))
                    {
                        var orParam = new System.Text.StringBuilder();
                        foreach (var tmpItem in searchParameters.QueryModel.Items)
                        {
                            if (tmpItem.OrGroup == conditionItem.OrGroup)
                            {
                                if (orParam.Length > 0)
                                    orParam.Append(" or ");
                                orParam.Append(ConvertMethodToSql<T>(tmpItem));
                            }
                        }
                        if (mSb.Length > 0)
                            mSb.Append(" and ");
                        mSb.Append("(" + orParam.ToString() + ")");
                        mProcOrGroups.Add(conditionItem.OrGroup);
                        continue;
                    }
                }
                else
                {
                    if (mSb.Length > 0)
                        mSb.Append(" and ");
                    mSb.Append(ConvertMethodToSql<T>(conditionItem));
                }
            }
            return mSb.ToString();
        }

        /// <summary>
        ///  获取某一个属性的查询语法
        /// </summary>
        /// <typeparam name="T">日志模型类型名称</typeparam>
        /// <param name="conditionItem"></param>
        /// <returns></returns>
        private string ConvertMethodToSql<T>(ConditionItem conditionItem)
        {
            // A condition without a field contributes an empty string.
            if (string.IsNullOrEmpty(conditionItem.Field)) return string.Empty;
            // Index fields registered for T take precedence over the default list. A null or empty
            // list makes every value a full-text term.
            if (!_TypeSerachIndexFileds.TryGetValue(typeof(T), out string[] mFileds))
            {
                mFileds = Default_SerachIndexFiled;
            }
            if (mFileds == null || mFileds.Length <= 0)
                mFileds = new string[0];
            // Only fields in the index list are addressed by name, matched case-insensitively. All
            // other fields become plain quoted full-text terms.
            var isSerachFiled = mFileds.Any(x => x.Equals(conditionItem.Field, StringComparison.OrdinalIgnoreCase));
            var value = string.Empty;
            var field = conditionItem.Field.ToUpper();
            switch (conditionItem.Method)
            {
                case QueryMethod.StdIn:
                case QueryMethod.StdNotIn:
                    // In-style conditions need a non-empty string array, and anything else leaves
                    // the term empty. For example, TTID with {"a","b"} gives (TTID:"a" or
                    // TTID:"b").
                    if (conditionItem.Value is string[] stgs && stgs.Length > 0)
                    {
                        var fstgs = stgs.Select(x => isSerachFiled ? $"{field}:\"{EscapeQueryValue(x)}\"" : $"\"{EscapeQueryValue(x)}\"");
                        value = $"({string.Join(" or ", fstgs)})";
                    }
                    break;
                // Every other method becomes the same exact-term form whatever its comparison, so
                // UserId with value 42 gives USERID:"42".
                default:
                    var mValue = EscapeQueryValue($"{conditionItem.Value}");
                    value = isSerachFiled ? $"{field}:\"{mValue}\"" : $"\"{mValue}\"";
                    break;
            }
            //添加一个Not
            switch (conditionItem.Method)
            {
                // Negating methods add a not prefix, so NotEqual on USERID 42 gives not
                // USERID:"42". An empty term is left empty.
                case QueryMethod.NotEqual:
                case QueryMethod.StdNotIn:
                case QueryMethod.NotLike:
                    if (!string.IsNullOrEmpty(value))
                        value = $"not {value}";
                    break;
            }

            return value;
        }

        /// <summary>
        /// 转义查询值中的反斜杠和双引号
        /// </summary>
        /// <param name="value">查询值</param>
        /// <returns></returns>
        private static string EscapeQueryValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return value ?? string.Empty;
            // Backslashes are doubled before quotes are escaped, because the reverse order would
            // double the backslash added for each quote. For example, a"b becomes a\"b.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// 获取日志访问服务客户端
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private static HttpLogServiceClient GetLogServiceClient(string connectionString)
        {
            var _parameters = connectionString.Split(';');
            // Exactly four semicolon-separated parts are required, so no part can itself contain a
            // semicolon.
            if (_parameters.Length != 4)
                throw new ArgumentException($"阿里云链接字符串不完整，应由四部分组成");
            return GetLogServiceClient(_parameters[0], _parameters[1], _parameters[2], _parameters[3]);
        }

        /// <summary>
        /// 获取日志访问服务客户端
        /// </summary>
        /// <param name="endPoint">日志服务获取点</param>
        /// <param name="accessKey">日志服务访问键</param>
        /// <param name="accessSecret">日志服务获取点秘钥</param>
        /// <param name="projectName">项目名称</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        private static HttpLogServiceClient GetLogServiceClient(string endPoint, string accessKey, string accessSecret, string projectName)
        {
            // Every part must be non-empty; otherwise an ArgumentNullException is thrown at the
            // end.
            if (!string.IsNullOrEmpty(accessKey) &&
                !string.IsNullOrEmpty(accessSecret)
                && !string.IsNullOrEmpty(endPoint) &&
                !string.IsNullOrEmpty(projectName))
            {
                var mType = $"{endPoint};{accessKey};{accessSecret};{projectName}";
                // The cache key is the rejoined four-part string, and each key gets ten client
                // slots that are filled lazily.
                if (!_LogClients.TryGetValue(mType, out var mClients))
                    _LogClients.TryAdd(mType, mClients = new Aliyun.Api.LogService.Infrastructure.Protocol.Http.HttpLogServiceClient[10]);
                // The generator is seeded from a new GUID's hash on each call and picks one of the
                // first MaxClient slots, so lowering MaxClient leaves the higher slots unused.
                var index = new Random(Guid.NewGuid().GetHashCode()).Next(MaxClient);

                var mClient = mClients[index];
                // An empty slot is filled with a client built from the endpoint, project and
                // credentials, and later calls that pick that slot reuse it.
                if (mClient == null)
                {
                    mClient = LogServiceClientBuilders.HttpBuilder
                                                    .Endpoint(endPoint, projectName)
                                                    .Credential(accessKey, accessSecret)
                                                    .Build();
                    mClients[index] = mClient;
                }
                return mClient;
            }
            throw new ArgumentNullException($"链接字符串信息错误都不能为空！！");
        }
    }
}
