/*
 * A contract resolver that keeps properties which Newtonsoft would otherwise skip for lack of a
 * member attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace Allevik.Framework.Core.StandardLib.JsonEx
{
    /// <summary>
    /// 不需要任何特性可以做到 Json 转换未指定的会抛弃
    /// </summary>
    public class IgnoreDataContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Members with an attribute keep their own ignore setting, and every other member is
            // forced back into serialization.
            if (!property.HasMemberAttribute)
            {
                property.Ignored = false;
            }
            return property;
        }
    }
}
