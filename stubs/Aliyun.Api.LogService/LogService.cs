// Stand-in for the Aliyun.Api.LogService SDK (log service client; no registry serves it).
// Log stores are kept on local disk, one JSON-lines file per project/logstore under
// <temp>/aliyun-sls; GetLogs answers search queries from them (field:"value", "value", not, and, or,
// parentheses) plus the analytic form "| SELECT count(1) AS name".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Aliyun.Api.LogService.Domain.Log;
using Aliyun.Api.LogService.Infrastructure.Protocol;
using Aliyun.Api.LogService.Infrastructure.Protocol.Http;

namespace Aliyun.Api.LogService
{
    public static class LogServiceClientBuilders
    {
        public static HttpLogServiceClientBuilder HttpBuilder => new HttpLogServiceClientBuilder();
    }
}

namespace Aliyun.Api.LogService.Domain.Log
{
    public class LogInfo
    {
        public DateTimeOffset Time { get; set; }
        public IDictionary<string, string> Contents { get; set; }
    }

    public class LogGroupInfo
    {
        public IList<LogInfo> Logs { get; set; }
    }

    public class PostLogsRequest
    {
        public PostLogsRequest(string logstoreName, LogGroupInfo logGroup)
        {
            LogstoreName = logstoreName;
            LogGroup = logGroup;
        }

        public string LogstoreName { get; }
        public LogGroupInfo LogGroup { get; }
    }

    public class GetLogsRequest
    {
        /// <param name="from">Unix seconds, included.</param>
        /// <param name="to">Unix seconds, excluded.</param>
        public GetLogsRequest(string logstoreName, int from, int to)
        {
            LogstoreName = logstoreName;
            From = from;
            To = to;
        }

        public string LogstoreName { get; }
        public int From { get; }
        public int To { get; }
        public string Query { get; set; }
        public int Offset { get; set; }
        /// <summary>Rows to return, 1 to 100; 0 means 100.</summary>
        public int Line { get; set; }
    }

    public class GetLogsResult
    {
        /// <summary>Number of logs the search matched, before paging.</summary>
        public long ProcessedRows { get; internal set; }
        public int Count { get; internal set; }
        public IList<IDictionary<string, string>> Logs { get; internal set; }
    }
}

namespace Aliyun.Api.LogService.Infrastructure.Protocol
{
    public class Response
    {
        private readonly HttpStatusCode status;
        private readonly string error;

        internal Response(HttpStatusCode status, string error)
        {
            this.status = status;
            this.error = error;
        }

        public bool IsSuccess => (int)status < 300;

        public Response EnsureSuccess()
        {
            Check();
            return this;
        }

        protected void Check()
        {
            if (!IsSuccess)
            {
                throw new InvalidOperationException("Log service request failed (" + (int)status + "): " + error);
            }
        }

        /// <summary>The HTTP form of the answer; a failure carries its error text as content.</summary>
        public HttpResponseMessage GetHttpResponseMessage()
            => new HttpResponseMessage(status) { Content = new StringContent(error ?? "") };
    }

    public class Response<TResult> : Response
    {
        internal Response(HttpStatusCode status, string error, TResult result) : base(status, error)
        {
            Result = result;
        }

        public TResult Result { get; }

        public new Response<TResult> EnsureSuccess()
        {
            Check();
            return this;
        }
    }
}

namespace Aliyun.Api.LogService.Infrastructure.Protocol.Http
{
    public class HttpLogServiceClientBuilder
    {
        private string endpoint;
        private string project;
        private string accessKeyId;

        /// <summary>
        /// The endpoint is only checked for being non-empty at Build and is never used afterwards,
        /// whereas the SDK's client sends its requests to it.
        /// </summary>
        public HttpLogServiceClientBuilder Endpoint(string endpoint, string project)
        {
            this.endpoint = endpoint;
            this.project = project;
            return this;
        }

        /// <summary>
        /// The secret is ignored here; the SDK's client signs every request with it.
        /// </summary>
        public HttpLogServiceClientBuilder Credential(string accessKeyId, string accessKeySecret)
        {
            this.accessKeyId = accessKeyId;
            return this;
        }

        public HttpLogServiceClient Build()
        {
            if (string.IsNullOrEmpty(endpoint) || string.IsNullOrEmpty(project) || string.IsNullOrEmpty(accessKeyId))
            {
                throw new ArgumentException("Endpoint, project and credential must be set before Build.");
            }
            return new HttpLogServiceClient(project);
        }
    }

    public class HttpLogServiceClient
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();
        private static readonly Regex Name = new Regex("^[A-Za-z0-9][A-Za-z0-9_-]*$");
        private readonly string project;

        internal HttpLogServiceClient(string project)
        {
            this.project = project;
        }

        private string StorePath(string logstore)
            => Path.Combine(Path.GetTempPath(), "aliyun-sls", project, logstore + ".jsonl");

        private static Response<T> Fail<T>(HttpStatusCode status, string message) => new Response<T>(status, message, default(T));

        public Task<Response> PostLogStoreLogsAsync(PostLogsRequest request)
        {
            if (!Name.IsMatch(project) || !Name.IsMatch(request.LogstoreName ?? ""))
            {
                return Task.FromResult(new Response(HttpStatusCode.BadRequest, "ParameterInvalid: project or logstore name"));
            }
            var path = StorePath(request.LogstoreName);
            var text = new StringBuilder();
            foreach (var log in request.LogGroup?.Logs ?? new LogInfo[0])
            {
                var line = new StoredLog { Time = log.Time.ToUnixTimeSeconds(), Contents = new Dictionary<string, string>(log.Contents ?? new Dictionary<string, string>()) };
                text.Append(JsonSerializer.Serialize(line)).Append('\n');
            }
            lock (Locks.GetOrAdd(path, _ => new object()))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, text.ToString());
            }
            return Task.FromResult<Response>(new Response(HttpStatusCode.OK, null));
        }

        /// <summary>
        /// Logs with From &lt;= time &lt; To that match the query, oldest first, Line of them from
        /// Offset; a store never written to is empty.
        /// </summary>
        public Task<Response<GetLogsResult>> GetLogsAsync(GetLogsRequest request)
        {
            if (!Name.IsMatch(project) || !Name.IsMatch(request.LogstoreName ?? ""))
            {
                return Task.FromResult(Fail<GetLogsResult>(HttpStatusCode.BadRequest, "ParameterInvalid: project or logstore name"));
            }
            var query = request.Query ?? "";
            int bar = LogQuery.AnalyticStart(query);
            Match count = null;
            if (bar >= 0)
            {
                count = Regex.Match(query.Substring(bar + 1), @"^\s*select\s+count\(\s*(1|\*)\s*\)(\s+as\s+(\w+))?\s*;?\s*$", RegexOptions.IgnoreCase);
                if (!count.Success)
                {
                    return Task.FromResult(Fail<GetLogsResult>(HttpStatusCode.BadRequest, "ParameterInvalid: only 'SELECT count(1) AS name' is supported after '|'"));
                }
                query = query.Substring(0, bar);
            }
            Func<IDictionary<string, string>, bool> filter;
            try
            {
                filter = LogQuery.Parse(query);
            }
            catch (FormatException ex)
            {
                return Task.FromResult(Fail<GetLogsResult>(HttpStatusCode.BadRequest, "ParameterInvalid: " + ex.Message));
            }
            var path = StorePath(request.LogstoreName);
            string[] lines;
            lock (Locks.GetOrAdd(path, _ => new object()))
            {
                lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            }
            var matched = lines.Where(l => l.Length > 0)
                .Select(l => JsonSerializer.Deserialize<StoredLog>(l))
                .Where(l => l.Time >= request.From && l.Time < request.To && filter(l.Contents))
                .OrderBy(l => l.Time)
                .ToList();
            IList<IDictionary<string, string>> logs;
            if (count != null)
            {
                var alias = count.Groups[3].Success ? count.Groups[3].Value : "_col0";
                logs = new List<IDictionary<string, string>> { new Dictionary<string, string> { [alias] = matched.Count.ToString() } };
            }
            else
            {
                int line = request.Line <= 0 ? 100 : Math.Min(request.Line, 100);
                logs = matched.Skip(Math.Max(0, request.Offset)).Take(line).Select(l => (IDictionary<string, string>)l.Contents).ToList();
            }
            var result = new GetLogsResult { ProcessedRows = matched.Count, Count = logs.Count, Logs = logs };
            return Task.FromResult(new Response<GetLogsResult>(HttpStatusCode.OK, null, result));
        }

        private class StoredLog
        {
            public long Time { get; set; }
            public Dictionary<string, string> Contents { get; set; }
        }
    }

    /// <summary>
    /// The search part of a query: terms key:"phrase", key:word, "phrase" or word (a phrase matches
    /// a value containing it, ignoring case; a bare term matches any value; * matches all), joined
    /// by and / or / not and parentheses. An empty operand matches all.
    /// </summary>
    internal static class LogQuery
    {
        /// <summary>Index of the '|' that starts the analytic part, or -1.</summary>
        internal static int AnalyticStart(string query)
        {
            bool quoted = false;
            for (int i = 0; i < query.Length; i++)
            {
                if (quoted && query[i] == '\\')
                {
                    i++;
                }
                else if (query[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && query[i] == '|')
                {
                    return i;
                }
            }
            return -1;
        }

        internal static Func<IDictionary<string, string>, bool> Parse(string query)
        {
            var tokens = Tokenize(query);
            int pos = 0;
            var result = Or(tokens, ref pos);
            if (pos < tokens.Count)
            {
                throw new FormatException("unexpected '" + tokens[pos].Text + "'");
            }
            return result;
        }

        private class Token
        {
            public string Text;
            public bool Quoted;
        }

        private static List<Token> Tokenize(string query)
        {
            var tokens = new List<Token>();
            for (int i = 0; i < query.Length;)
            {
                char ch = query[i];
                if (char.IsWhiteSpace(ch))
                {
                    i++;
                }
                else if (ch == '(' || ch == ')' || ch == ':')
                {
                    tokens.Add(new Token { Text = ch.ToString() });
                    i++;
                }
                else if (ch == '"')
                {
                    var sb = new StringBuilder();
                    for (i++; i < query.Length && query[i] != '"'; i++)
                    {
                        if (query[i] == '\\' && i + 1 < query.Length)
                        {
                            i++;
                        }
                        sb.Append(query[i]);
                    }
                    if (i >= query.Length)
                    {
                        throw new FormatException("unclosed quote");
                    }
                    i++;
                    tokens.Add(new Token { Text = sb.ToString(), Quoted = true });
                }
                else
                {
                    int start = i;
                    while (i < query.Length && !char.IsWhiteSpace(query[i]) && "():\"".IndexOf(query[i]) < 0)
                    {
                        i++;
                    }
                    tokens.Add(new Token { Text = query.Substring(start, i - start) });
                }
            }
            return tokens;
        }

        private static bool IsWord(List<Token> tokens, int pos, string word)
            => pos < tokens.Count && !tokens[pos].Quoted && string.Equals(tokens[pos].Text, word, StringComparison.OrdinalIgnoreCase);

        private static Func<IDictionary<string, string>, bool> Or(List<Token> tokens, ref int pos)
        {
            var left = And(tokens, ref pos);
            while (IsWord(tokens, pos, "or"))
            {
                pos++;
                var l = left;
                var r = And(tokens, ref pos);
                left = c => l(c) || r(c);
            }
            return left;
        }

        private static Func<IDictionary<string, string>, bool> And(List<Token> tokens, ref int pos)
        {
            var left = Unary(tokens, ref pos);
            while (pos < tokens.Count && !IsWord(tokens, pos, "or") && !IsWord(tokens, pos, ")"))
            {
                if (IsWord(tokens, pos, "and"))
                {
                    pos++;
                }
                var l = left;
                var r = Unary(tokens, ref pos);
                left = c => l(c) && r(c);
            }
            return left;
        }

        private static Func<IDictionary<string, string>, bool> Unary(List<Token> tokens, ref int pos)
        {
            if (pos >= tokens.Count || IsWord(tokens, pos, "and") || IsWord(tokens, pos, "or") || IsWord(tokens, pos, ")"))
            {
                return c => true;
            }
            if (IsWord(tokens, pos, "not"))
            {
                pos++;
                var inner = Unary(tokens, ref pos);
                return c => !inner(c);
            }
            var token = tokens[pos++];
            if (token.Text == "(" && !token.Quoted)
            {
                var inner = Or(tokens, ref pos);
                if (!IsWord(tokens, pos, ")"))
                {
                    throw new FormatException("missing ')'");
                }
                pos++;
                return inner;
            }
            if (IsWord(tokens, pos, ":"))
            {
                pos++;
                if (pos >= tokens.Count)
                {
                    throw new FormatException("missing value after '" + token.Text + ":'");
                }
                var key = token.Text;
                var value = tokens[pos++];
                return c => c.Any(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase) && Contains(kv.Value, value));
            }
            if (token.Text == "*" && !token.Quoted)
            {
                return c => true;
            }
            return c => c.Values.Any(v => Contains(v, token));
        }

        private static bool Contains(string value, Token term)
            => !term.Quoted && term.Text == "*" || (value ?? "").IndexOf(term.Text, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
