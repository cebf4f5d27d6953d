/*
 * Default source that returns the scanned map unchanged, used when no other
 * ICustomAdvancedSearchSource is registered.
 */
using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class NullCustomAdvancedSearchSource:CustomAdvancedSearchSourceBase
    {
        public override Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> BuildAdnvacedSources(Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> autoComplates)
        {
            return autoComplates;
        }
    }
}
