/*
 * Value-equality key for a resource's system and module, so that it can serve as a dictionary key.
 * Equality and hashing both come from StringKey.
 */
using System;

namespace Allevik.Framework.Core.StandardLib.Resource
{
    /// <summary>
    /// 资源所属模块；系统与模块都为空时为公共资源。按值比较（用作字典键）
    /// </summary>
    public class ModuleKey : IEquatable<ModuleKey>
    {
        public string SysId { get; set; }

        public string ModuleId { get; set; }

        public bool IsPublic => string.IsNullOrEmpty(SysId) && string.IsNullOrEmpty(ModuleId);

        /// <summary>
        /// Null and empty parts format the same way: SysId "S" with ModuleId null gives "S:", which
        /// equals "S" with "".
        /// </summary>
        public string StringKey => $"{SysId}:{ModuleId}";

        public bool Equals(ModuleKey other) => other != null && StringKey == other.StringKey;

        public override bool Equals(object obj) => Equals(obj as ModuleKey);

        /// <summary>
        /// The hash follows the mutable SysId and ModuleId, so they must not change while the
        /// instance is a dictionary key.
        /// </summary>
        public override int GetHashCode() => StringKey.GetHashCode();
    }
}
