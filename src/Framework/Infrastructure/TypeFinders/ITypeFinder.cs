/*
 * Gives the assemblies to scan: the contract assemblies only, or all loaded ones.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Allevik.Framework.Infrastructure.TypeFinders
{
    /// <summary>
    /// 查找框架与业务程序集
    /// </summary>
    public interface ITypeFinder
    {
        IEnumerable<Assembly> GetAssemblies(bool onlyContractAssemblies);
    }
}
