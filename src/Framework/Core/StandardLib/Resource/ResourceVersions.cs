/*
 * Reads and writes resource version strings as fields of the single Redis hash
 * "RESOURCE:VERSIONS". Each field is a resource's base key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Allevik.Framework.Redis;

namespace Allevik.Framework.Core.StandardLib.Resource
{
    /// <summary>
    /// 资源版本：Redis hash "RESOURCE:VERSIONS"，字段为资源的基础键
    /// </summary>
    public class ResourceVersions
    {
        private const string VersionsKey = "RESOURCE:VERSIONS";
        private readonly IRedisClient _redisClient;

        public ResourceVersions(IRedisClient redisClient)
        {
            _redisClient = redisClient;
        }

        public Task<string> GetResourceVersionFromRedis(string versionKey) => _redisClient.HashGetAsync(VersionsKey, versionKey);

        /// <summary>
        /// Writes one field through HashMSetAsync and passes an expiry of 720 hours.
        /// </summary>
        public Task SetResourceVersionToRedis(string versionKey, string version) =>
            _redisClient.HashMSetAsync(VersionsKey, new Dictionary<string, string> { [versionKey] = version }, TimeSpan.FromHours(720), false);
    }
}
