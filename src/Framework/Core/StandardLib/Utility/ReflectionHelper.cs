using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.Extensions.DependencyModel;

namespace Allevik.Framework.Core.StandardLib.Utility
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// 使用泛型搜尋實作某一介面的類別，不包含自己
        /// </summary>
        /// <typeparam name="TType">泛型型態</typeparam>
        /// <returns></returns>
        public static IEnumerable<Type> GetAssignableFrom<TType>() where TType : class
        {
            return GetAssignableFrom(typeof(TType));
        }

        /// <summary>
        /// 搜尋實作某一介面的類別，不包含自己
        /// </summary>
        /// <param name="baseType"></param>
        /// <returns></returns>
        public static IEnumerable<Type> GetAssignableFrom(Type baseType)
        {
            // Types that fail to load and assemblies that cannot be loaded are skipped.
            var assemblys = GetContractAssemblys().Distinct();
            try
            {
                return assemblys.SelectMany(assembly =>
                {
                    // Only concrete classes are returned, and baseType itself is excluded.
                    return GetLoadableTypes(assembly).Where(type => type.IsClass && !type.IsAbstract && baseType != type && baseType.IsAssignableFrom(type));
                }).ToArray();
            }
            catch
            {
                return new Type[]{ };
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }

        /// <summary>
        /// 透過 DependencyContext.Default 取得，但在某些狀況會拿到不完整的 assembly 數量，原因不明
        /// </summary>
        public static IEnumerable<Assembly> GetContractAssemblys()
        {
            // Only libraries whose names start with "SCM." or "Allevik" are searched, and the
            // match is case-sensitive.
            var libs = DependencyContext.Default.CompileLibraries.Where(lib => lib.Name.StartsWith("SCM.") || lib.Name.StartsWith("Allevik"));
            foreach (var lib in libs)
            {
                // Loading is lazy; a library that cannot be loaded is skipped.
                Assembly assembly;
                try
                {
                    assembly = AssemblyLoadContext.Default.LoadFromAssemblyName(new AssemblyName(lib.Name));
                }
                catch (Exception ex) when (ex is FileNotFoundException || ex is FileLoadException || ex is BadImageFormatException)
                {
                    continue;
                }
                yield return assembly;
            }
        }
        
    }
}
