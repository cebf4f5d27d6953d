/*
 * Static Redis access: each public method resolves the node's database through one shared
 * connection manager, builds the key with Key, and issues StackExchange.Redis commands. Values
 * pass through ToValue on write and FromValue on read, so strings stay raw text and other types
 * become JSON. Hash writes and Increment send the write and the expiry as two separate commands,
 * and the expiry covers the whole key, not single fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Cache;
using StackExchange.Redis;

namespace Allevik.FrameWorkCore.Redis
{
    /// <summary>
    /// Redis 访问：node 为 RedisConfig 中的节点名；logicName 为逻辑分区，"default" 之外的分区键前加 "{logicName}:"。
    /// 字符串原样存取，其它类型存为 JSON；不存在的键读为 default(T)
    /// </summary>
    public static class RedisProxy
    {
        /// <summary>
        /// Keys in this partition get no prefix; the comparison is ordinal, so "Default" is a
        /// separate partition with a "Default:" prefix.
        /// </summary>
        private const string DefaultLogicName = "default";

        /// <summary>
        /// Created here directly, so it is a different instance from the manager the service
        /// container registers.
        /// </summary>
        private static readonly RedisConnectionManager connectionManager = new RedisConnectionManager();

        /// <summary>
        /// Runs on every call: the node name is looked up in RedisConfig and the manager is asked
        /// for a connection by its connection string.
        /// </summary>
        private static IDatabase Db(string node) => connectionManager.GetConnection(RedisConfig.GetNode(node).RedisConnectionString).GetDatabase();

        /// <summary>
        /// Example: logicName "order" and key "42" give "order:42"; logicName "default" gives "42".
        /// </summary>
        private static RedisKey Key(string logicName, string key) => logicName == DefaultLogicName ? key : logicName + ":" + key;

        /// <summary>
        /// A string is stored verbatim; any other value, numbers and null included, becomes JSON
        /// text, e.g. 5 becomes "5".
        /// </summary>
        private static RedisValue ToValue<T>(T value) => value is string s ? s : Newtonsoft.Json.JsonConvert.SerializeObject(value);

        private static T FromValue<T>(RedisValue value)
        {
            if (value.IsNull)
                return default(T);
            // Strings are returned without JSON parsing, matching the raw write in ToValue;
            // parsing raw text such as abc as JSON would throw.
            if (typeof(T) == typeof(string))
                return (T)(object)(string)value;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
        }

        public static bool ContainsKey(string node, string logicName, string key) => Db(node).KeyExists(Key(logicName, key));

        public static bool ContainsKey(string node, string logicName, string key, string field) => Db(node).HashExists(Key(logicName, key), field);

        public static T Get<T>(string node, string logicName, string key) => FromValue<T>(Db(node).StringGet(Key(logicName, key)));

        public static string Get(string node, string logicName, string key) => Db(node).StringGet(Key(logicName, key));

        public static async Task<T> GetAsync<T>(string node, string logicName, string key) => FromValue<T>(await Db(node).StringGetAsync(Key(logicName, key)).ConfigureAwait(false));

        public static async Task<T> GetHashAsync<T>(string node, string logicName, string key, string field) => FromValue<T>(await Db(node).HashGetAsync(Key(logicName, key), field).ConfigureAwait(false));

        public static long GetHashSize(string node, string logicName, string key) => Db(node).HashLength(Key(logicName, key));

        public static T GetHash<T>(string node, string logicName, string key, string field) => FromValue<T>(Db(node).HashGet(Key(logicName, key), field));

        public static Dictionary<string, T> GetHash<T>(string node, string logicName, string key, string[] fields)
        {
            var values = Db(node).HashGet(Key(logicName, key), fields.Select(f => (RedisValue)f).ToArray());
            var result = new Dictionary<string, T>();
            for (int i = 0; i < fields.Length; i++)
            {
                // Absent fields are left out rather than stored as default: with fields a and b
                // where only a exists, the result has one entry.
                if (!values[i].IsNull)
                    result[fields[i]] = FromValue<T>(values[i]);
            }
            return result;
        }

        public static Dictionary<string, T> GetHashAll<T>(string node, string logicName, string key)
        {
            return Db(node).HashGetAll(Key(logicName, key)).ToDictionary(e => (string)e.Name, e => FromValue<T>(e.Value));
        }

        public static bool SetHash<T>(string node, string logicName, string key, string field, T value, TimeSpan expiry)
        {
            var db = Db(node);
            db.HashSet(Key(logicName, key), field, ToValue(value));
            // The expiry is reset for the whole hash on every field write; the result is that of
            // EXPIRE, not of the field write.
            return db.KeyExpire(Key(logicName, key), expiry);
        }

        public static bool SetHash<T>(string node, string logicName, string key, IDictionary<string, T> values, TimeSpan expiry)
        {
            // Nothing is sent for an empty or null map, so an existing expiry is left as it was.
            if (values == null || values.Count == 0)
                return true;
            var db = Db(node);
            db.HashSet(Key(logicName, key), values.Select(v => new HashEntry(v.Key, ToValue(v.Value))).ToArray());
            return db.KeyExpire(Key(logicName, key), expiry);
        }

        public static bool RemoveHashKey(string node, string logicName, string key, string field) => Db(node).HashDelete(Key(logicName, key), field);

        public static bool RemoveKey(string node, string logicName, string key) => Db(node).KeyDelete(Key(logicName, key));

        /// <summary>
        /// 剩余秒数；键不存在或没有过期时间时为 -1
        /// </summary>
        public static long GetKeyExpire(string node, string logicName, string key)
        {
            var ttl = Db(node).KeyTimeToLive(Key(logicName, key));
            return ttl.HasValue ? (long)ttl.Value.TotalSeconds : -1;
        }

        public static bool SetKeyExpire(string node, string logicName, string key, TimeSpan expiry) => Db(node).KeyExpire(Key(logicName, key), expiry);

        public static bool Set<T>(string node, string logicName, string key, T value, TimeSpan expiry) => Db(node).StringSet(Key(logicName, key), ToValue(value), expiry, When.Always);

        /// <summary>
        /// Returns false and changes nothing when the key already exists; the value is stored raw,
        /// not as JSON.
        /// </summary>
        public static bool SetNX(string node, string logicName, string key, string value, TimeSpan expiry) => Db(node).StringSet(Key(logicName, key), value, expiry, When.NotExists);

        /// <summary>
        /// Succeeds only when the key is absent; LockExtend and LockRelease succeed only while the
        /// stored value equals the one passed, but LockExpire changes the expiry without that
        /// check.
        /// </summary>
        public static bool LockTake(string node, string logicName, string key, string value, TimeSpan expiry) => Db(node).LockTake(Key(logicName, key), value, expiry);

        public static bool LockExpire(string node, string logicName, string key, TimeSpan expiry) => Db(node).KeyExpire(Key(logicName, key), expiry);

        public static string LockQuery(string node, string logicName, string key) => Db(node).LockQuery(Key(logicName, key));

        public static bool LockExtend(string node, string logicName, string key, string value, TimeSpan expiry) => Db(node).LockExtend(Key(logicName, key), value, expiry);

        public static bool LockRelease(string node, string logicName, string key, string value) => Db(node).LockRelease(Key(logicName, key), value);

        /// <summary>
        /// 计数器的过期时间在创建时设定，之后的增减不再延长
        /// </summary>
        public static long Increment(string node, string logicName, string key, TimeSpan expiry, long value)
        {
            var db = Db(node);
            // INCRBY starts a missing key at 0, then EXPIRE with NX sets a TTL only on a key
            // without one. Example with 10 minutes and value 5: the first call returns 5 and sets
            // 10 minutes; a call 3 minutes later returns 10 with about 7 minutes left.
            var result = db.StringIncrement(Key(logicName, key), value);
            db.KeyExpire(Key(logicName, key), expiry, ExpireWhen.HasNoExpiry);
            return result;
        }

        public static long Decrement(string node, string logicName, string key, TimeSpan expiry) => Increment(node, logicName, key, expiry, -1);

        /// <summary>
        /// 一次往返写入全部键，过期时间为 CacheManager.LongTimeSpan
        /// </summary>
        public static bool BatchSet<T>(string node, string logicName, List<KeyValuePair<string, T>> keys)
        {
            if (keys == null || keys.Count == 0)
                return true;
            var batch = Db(node).CreateBatch();
            // The tasks must be created before Execute, which sends all queued SET commands
            // together; each key gets CacheManager.LongTimeSpan.
            var tasks = keys.Select(k => batch.StringSetAsync(Key(logicName, k.Key), ToValue(k.Value), CacheManager.LongTimeSpan, When.Always)).ToArray();
            batch.Execute();
            // Blocks the calling thread until every reply arrives; true only if every SET
            // succeeded.
            return Task.WhenAll(tasks).GetAwaiter().GetResult().All(r => r);
        }

        public static long HashIncrement(string node, string logicName, string key, string field, long value) => Db(node).HashIncrement(Key(logicName, key), field, value);

        public static long HashDecrement(string node, string logicName, string key, string field, long value) => Db(node).HashDecrement(Key(logicName, key), field, value);

        public static long StringIncrement(string node, string logicName, string key, long value) => Db(node).StringIncrement(Key(logicName, key), value);

        public static long StringDecrement(string node, string logicName, string key, long value) => Db(node).StringDecrement(Key(logicName, key), value);
    }
}
