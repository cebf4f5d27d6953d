/*
 * Replaces the shared mapper with one built only from the given configuration, so each call
 * discards the maps of earlier calls.
 */
using System;
using AutoMapper;
using Allevik.Framework;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 全局 AutoMapper 配置：Init 以给定的映射重建 AllevikContexts.Context.Mapper
    /// </summary>
    public static class AutoMapperConfiguration
    {
        public static void Init(Action<IMapperConfigurationExpression> configure)
        {
            AllevikContexts.Context.Mapper = new MapperConfiguration(configure).CreateMapper();
        }
    }
}
