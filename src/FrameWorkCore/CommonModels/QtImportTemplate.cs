/*
 * Data contract for one import template entry, linking an import setting id to a template id and
 * name, with operation, type, system-created and default markers all held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [DataContract]
    [Serializable]
    public class QtImportTemplate
    {
        [DataMember]
        public String ImportSettingID { get; set; }

        [DataMember]
        public String ImportTemplateID { get; set; }

        [DataMember]
        public String ImportTemplateName { get; set; }

        [DataMember]
        public String ImportOperation { get; set; }

        [DataMember]
        public String ImportType { get; set; }

        [DataMember]
        public String IsSysCreated { get; set; }

        [DataMember]
        public String IsDefault { get; set; }
    }
}
