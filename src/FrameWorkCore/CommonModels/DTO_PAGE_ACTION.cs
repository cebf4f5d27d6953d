/*
 * DTO_PAGE_ACTION is a data contract linking a system, menu and function to a controller, view,
 * action, page name and default URL; PAGE_ACTION_VERFIY pairs a PAGE_ACTION_TYPE with a key
 * string.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable]
    [DataContract]
    public class DTO_PAGE_ACTION
    {
        [DataMember]
        public String SYSID { get; set; }

        [DataMember]
        public String MENU_ID { get; set; }

        [DataMember]
        public String FUNCTION_ID { get; set; }

        [DataMember]
        public String CONTROLLER_NAME { get; set; }

        [DataMember]
        public String VIEW { get; set; }

        [DataMember]
        public String DEFAULT_URL { get; set; }

        [DataMember]
        public String PAGE_NAME { get; set; }

        [DataMember]
        public String ACTION_NAME { get; set; }

    }

    /// <summary>
    /// Carries no [Serializable] or [DataContract] attribute, unlike the class above.
    /// </summary>
    public class PAGE_ACTION_VERFIY
    {
        public PAGE_ACTION_TYPE ACTION_TYPE  { get; set; }
        public String VERFIY_KEY  { get; set; }
    }
}
