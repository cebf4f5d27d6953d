/*
 * Resolves a named Redis node to its connection string and caches the result per name. The Node
 * element in the framework config file wins; otherwise the app setting RedisConnectionString is
 * used.
 */
using System;
using System.Collections.Concurrent;
using System.Xml;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Allevik.FrameWorkCore.Redis
{
    /// <summary>
    /// Redis 节点配置：Allevik.FrameWorkCore.config 中的 &lt;RedisConfig&gt;&lt;Node Name="default" RedisConnectionString="..."/&gt;&lt;/RedisConfig&gt;；
    /// 没有本地配置文件时（配置可能要从 Redis 读取）用 app setting "RedisConnectionString"
    /// </summary>
    public static class RedisConfig
    {
        private static readonly ConcurrentDictionary<string, RedisNode> nodes = new ConcurrentDictionary<string, RedisNode>();

        public static RedisNode GetNode(string name)
        {
            // A failed lookup throws and is not cached, so an unconfigured name throws on every
            // call. Under a race the factory may run twice, and the first stored result wins.
            return nodes.GetOrAdd(name, n =>
            {
                string connectionString = null;
                if (AllevikFrameWorkCoreConfig.ConfigFileIsExist())
                {
                    // Example: GetNode with name cache selects //RedisConfig/Node[@Name='cache'].
                    var node = AllevikFrameWorkCoreConfig.GetConfigXml().SelectSingleNode($"//RedisConfig/Node[@Name='{n}']") as XmlElement;
                    connectionString = node?.GetAttribute("RedisConnectionString");
                }
                if (string.IsNullOrEmpty(connectionString))
                {
                    // The app setting is not tied to a node name, so every node without its own
                    // element gets the same connection string.
                    connectionString = StandardToolFactory.ToolInstanst.GetAppSetting("RedisConnectionString");
                }
                if (string.IsNullOrEmpty(connectionString))
                {
                    throw new Exception($"Redis node '{n}' is not configured (RedisConfig/Node in Allevik.FrameWorkCore.config or app setting RedisConnectionString)");
                }
                return new RedisNode { Name = n, RedisConnectionString = connectionString };
            });
        }
    }

    public class RedisNode
    {
        public string Name { get; set; }

        public string RedisConnectionString { get; set; }
    }
}
