/*
 * Reports the system's supported languages and its modules as plain lists.
 */
using System;
using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.Resource
{
    public interface IResourceBase
    {
        List<String> GetSysSupportLanguages();
        List<ModuleKey> GetSysModules();
    }
}
