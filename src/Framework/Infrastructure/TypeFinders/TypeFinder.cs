/*
 * The contract branch removes duplicates and builds a new list on each call. The other branch
 * returns the assemblies loaded at the moment of the call, so assemblies loaded later are not
 * included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Allevik.Framework.Core.StandardLib.Utility;

namespace Allevik.Framework.Infrastructure.TypeFinders
{
    /// <summary>
    /// 程序集来自依赖清单中名称以 SCM./Allevik 开头的库；onlyContractAssemblies 为假时返回当前已加载的全部程序集
    /// </summary>
    public class TypeFinder : ITypeFinder
    {
        public IEnumerable<Assembly> GetAssemblies(bool onlyContractAssemblies)
        {
            return onlyContractAssemblies ? ReflectionHelper.GetContractAssemblys().Distinct().ToList() : AppDomain.CurrentDomain.GetAssemblies();
        }
    }
}
