/*
 * Hands out one ConnectionMultiplexer per connection string, shared by all instances through a
 * static dictionary.
 */
using System;
using System.Collections.Concurrent;
using StackExchange.Redis;

namespace Allevik.FrameWorkCore.Redis
{
    public interface IRedisConnectionManager
    {
        IConnectionMultiplexer GetConnection(string connectionString);
    }

    /// <summary>
    /// 每个连接串一个进程内共享的连接；连接失败不抛出，服务恢复后自动重连
    /// </summary>
    public class RedisConnectionManager : IRedisConnectionManager
    {
        private static readonly ConcurrentDictionary<string, Lazy<ConnectionMultiplexer>> connections = new ConcurrentDictionary<string, Lazy<ConnectionMultiplexer>>();

        public IConnectionMultiplexer GetConnection(string connectionString)
        {
            // Lazy makes Connect run once per string even if GetOrAdd's factory races. With
            // AbortOnConnectFail false, Connect returns and keeps retrying instead of throwing. An
            // exception from Parse is cached by Lazy and rethrown on later calls.
            return connections.GetOrAdd(connectionString, cs => new Lazy<ConnectionMultiplexer>(() =>
            {
                var options = ConfigurationOptions.Parse(cs);
                options.AbortOnConnectFail = false;
                return ConnectionMultiplexer.Connect(options);
            })).Value;
        }
    }
}
