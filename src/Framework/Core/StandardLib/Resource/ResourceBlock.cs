/*
 * Nested dictionary of text resources keyed by language, then module, then resource key.
 */
using System;
using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.Resource
{
    /// <summary>
    /// 一批文本资源：语言 -> 模块 -> (资源键 -> 文本)
    /// </summary>
    public class ResourceBlock : Dictionary<string, Dictionary<ModuleKey, IDictionary<string, string>>>
    {
        /// <summary>
        /// Language keys ignore case, so "ZH-CN" and "zh-cn" find the same entry; the inner
        /// dictionaries use their own comparers.
        /// </summary>
        public ResourceBlock() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
