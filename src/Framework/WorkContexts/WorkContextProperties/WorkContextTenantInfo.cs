/*
 * Tenant of a work context; Ttid stays null until it is set.
 */
namespace Allevik.Framework.WorkContexts.WorkContextProperties
{
    public class WorkContextTenantInfo
    {
        public string Ttid { get; set; }
    }
}
