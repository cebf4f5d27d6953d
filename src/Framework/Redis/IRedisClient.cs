/*
 * Puts a string-only interface over StackExchange.Redis hash and set commands for one Redis node.
 * RedisClient gets the database from the connection manager on every call, using the connection
 * string of the node named "default". HashMSetAsync queues its commands in one transaction, so the
 * delete, write and expiry are applied together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Redis;
using StackExchange.Redis;

namespace Allevik.Framework.Redis
{
    /// <summary>
    /// 直接访问 Redis（键原样使用，不分逻辑分区）
    /// </summary>
    public interface IRedisClient
    {
        Task<string> HashGetAsync(string key, string field);

        Task<IDictionary<string, string>> HashGetAllAsync(string key);

        Task<string[]> SetMembersAsync(string key);

        Task<long> HashLengthAsync(string key);

        Task<bool> KeyDeleteAsync(string key);

        Task<bool> SetAddAsync(string key, string value);

        Task<long> SetAddAsync(string key, string[] values);

        /// <summary>
        /// 写入多个字段并设置过期时间；replace 为 true 时整个 hash 被这些字段替换
        /// </summary>
        Task HashMSetAsync(string key, IDictionary<string, string> values, TimeSpan expiry, bool replace);
    }

    /// <summary>
    /// IRedisClient on the "default" node of RedisConfig
    /// </summary>
    public class RedisClient : IRedisClient
    {
        private readonly IRedisConnectionManager _connectionManager;

        public RedisClient(IRedisConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// GetDatabase with no index uses the connection's default database.
        /// </summary>
        private IDatabase Db => _connectionManager.GetConnection(RedisConfig.GetNode("default").RedisConnectionString).GetDatabase();

        /// <summary>
        /// A missing key or field yields null.
        /// </summary>
        public async Task<string> HashGetAsync(string key, string field) => await Db.HashGetAsync(key, field);

        public async Task<IDictionary<string, string>> HashGetAllAsync(string key) =>
            (await Db.HashGetAllAsync(key)).ToDictionary(e => (string)e.Name, e => (string)e.Value);

        public async Task<string[]> SetMembersAsync(string key) => (await Db.SetMembersAsync(key)).Select(v => (string)v).ToArray();

        public Task<long> HashLengthAsync(string key) => Db.HashLengthAsync(key);

        public Task<bool> KeyDeleteAsync(string key) => Db.KeyDeleteAsync(key);

        public Task<bool> SetAddAsync(string key, string value) => Db.SetAddAsync(key, value);

        /// <summary>
        /// Returns how many members were new: adding a, a, b to an empty set gives 2. An empty
        /// array returns 0 without calling the server.
        /// </summary>
        public Task<long> SetAddAsync(string key, string[] values) =>
            values.Length == 0 ? Task.FromResult(0L) : Db.SetAddAsync(key, values.Select(v => (RedisValue)v).ToArray());

        public async Task HashMSetAsync(string key, IDictionary<string, string> values, TimeSpan expiry, bool replace)
        {
            var transaction = Db.CreateTransaction();
            // The queued tasks are discarded because they finish only when ExecuteAsync runs. With
            // replace set and no values, the key is deleted and stays absent.
            if (replace)
                _ = transaction.KeyDeleteAsync(key);
            if (values.Count > 0)
                _ = transaction.HashSetAsync(key, values.Select(v => new HashEntry(v.Key, v.Value)).ToArray());
            // Expiry is reset on every call; a zero or negative span makes Redis delete the key.
            _ = transaction.KeyExpireAsync(key, expiry);
            await transaction.ExecuteAsync();
        }
    }
}
