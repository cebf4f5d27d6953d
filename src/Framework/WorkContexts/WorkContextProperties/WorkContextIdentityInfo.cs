/*
 * Identity of a work context; a new instance has IsAuthenticated false and all strings null.
 */
namespace Allevik.Framework.WorkContexts.WorkContextProperties
{
    public class WorkContextIdentityInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsAuthenticated { get; set; }

        public string Ssid { get; set; }
    }
}
