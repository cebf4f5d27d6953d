/*
 * Groups a cached value with its cache attribute, its expiry time and its argument array, as plain
 * settable properties with no logic.
 */
using System;
using Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client.Attributes;

namespace Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client
{
    class WcfApiLocalCacheInfo
    {

        public WcfApiLocalCacheAttribute Attribute {get;set;}

        public object Value {get;set;}

        public DateTime ExpireTime {get;set;}

        /// <summary>
        /// 執行方法的參數
        /// </summary>
        public object[] Args {get;set;}

    }
}
