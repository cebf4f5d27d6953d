/*
 * Data contracts for template sets and user locations: a TemplateSet holds its own fields plus a
 * list of TemplateSetDetail rows, each of which carries the same TEMPLATE_SET_ID field, and
 * ListUserLocations pairs a user id with one location. Every property is a [DataMember], so
 * DataContractSerializer writes all of them; flag fields such as IS_ACTIVE or IS_DEFAULT are
 * strings, not booleans.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable]
    [DataContract]
    public class TemplateSet
    {
        [DataMember]
        public String TEMPLATE_SET_ID { get; set; }

        [DataMember]
        public String SYS_NAME { get; set; }

        [DataMember]
        public String DOMAIN_NAME { get; set; }

        [DataMember]
        public String MODULE_NAME { get; set; }

        [DataMember]
        public String TYPE_PSC { get; set; }

        [DataMember]
        public String IS_ACTIVE { get; set; }

        /// <summary>
        /// No constructor fills this list, so it is null until assigned; readers should allow for
        /// null as well as empty.
        /// </summary>
        [DataMember]       
        public List<TemplateSetDetail> TemplateSetDetailList { get; set; }

        [DataMember]
        public String FILE_NAME { get; set; }

        [DataMember]
        public String SYS_MODULE_VALUE { get; set; }
    }

    [Serializable]
    [DataContract]
    public class TemplateSetDetail
    {
        [DataMember]
        public String GUID { get; set; }

        [DataMember]
        public String TEMPLATE_SET_ID { get; set; }

        [DataMember]
        public String LINE_ID { get; set; }

        [DataMember]
        public String FIELD_NAME { get; set; }

        [DataMember]
        public String IS_KEY_FIELD { get; set; }

        [DataMember]
        public String IS_MUST_INPUT { get; set; }

        [DataMember]
        public String IS_DISPLAY { get; set; }

        [DataMember]
        public String IMPORT_DEFAULT_VALUE { get; set; }

        [DataMember]
        public String IMPORT_SHEET_NAME { get; set; }

        [DataMember]
        public String SYS_MODULE_VALUE { get; set; }        
    }

    [Serializable]
    [DataContract]
    public class ListUserLocations
    {
        [DataMember]
        public String USERINFO_ID { get; set; }

        [DataMember]
        public String LOCATION_GID { get; set; }

        [DataMember]
        public String LOCATION_ID { get; set; }

        [DataMember]
        public String LOCATION_NAME { get; set; }

        /// <summary>
        /// Nullable, so a missing creation date stays null instead of DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? CREATED_DATE { get; set; }

        [DataMember]
        public String CREATED_BY { get; set; }

        [DataMember]
        public String IS_DEFAULT { get; set; }
    }
}
