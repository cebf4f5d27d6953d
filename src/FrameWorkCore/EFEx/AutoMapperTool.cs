/*
 * Wraps AutoMapper for the framework. RegAllProfiles hands a list of profiles to
 * AutoMapperConfiguration.Init, which adds them inside its configuration callback. The static Map
 * overloads do no mapping of their own: they forward to the Mapper held on the shared
 * AllevikContexts.Context.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Allevik.Framework;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// AutoMaper配置 升级到3.5以后不再建议使用这个基类,请直接使用IMapperProfile接口注册,框架会在后续版本移除这个基类
    /// </summary>
    [Obsolete("升级到3.5以后不再建议使用这个基类,请直接使用IMapperProfile接口注册,框架会在后续版本移除这个基类")]
    public class AutoMapperTool
    {

        [Obsolete("已过期,不再使用")]
        public virtual List<Profile> GetProfiles()
        {
            // The base version always returns an empty list. Passing its result to RegAllProfiles
            // therefore adds nothing unless a subclass overrides it.
            return new List<Profile>();
        }


        public void RegAllProfiles(List<Profile> profiles)
        {
            AutoMapperConfiguration.Init(a =>
            {
                //注册全局Mapping
                foreach (var item in profiles)
                {
                    // Profiles are added in list order, and an empty list registers no mappings.
                    a.AddProfile(item);
                }
            });
        }

        /// <summary>
        /// 映射到目标
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            // Creates and returns a new TDestination from source through the context's mapper.
            return Allevik.Framework.AllevikContexts.Context.Mapper.Map<TSource, TDestination>(source);
        }

        /// <summary>
        /// 映射到目标
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <returns></returns>
        public static TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            // Maps onto the destination object the caller supplies rather than creating a new one,
            // then returns the mapped result.
            return Allevik.Framework.AllevikContexts.Context.Mapper.Map<TSource, TDestination>(source, destination);
        }
    }
}
