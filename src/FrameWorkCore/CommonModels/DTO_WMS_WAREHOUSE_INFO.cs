/*
 * Data contract for a warehouse record that also carries organization fields (WH_ORG_GID,
 * WH_ORG_NAME, IS_SWITCH_BY_ORG, BELONG_ORG_ID) and user fields (USER_ID, USERINFOID, TTID), next
 * to the warehouse's id, name, icon, default flag, sequence number and the database connection
 * fields for that warehouse: server, database, login, password, port, type, schema and character
 * set. WHCONFIGUDF1 to WHCONFIGUDF15 are string slots whose meaning this type does not fix. Every
 * property is a [DataMember] and no constructor sets defaults, so strings start as null.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 仓库数据库信息
    /// </summary>
    [Serializable]
    [DataContract]
    public class DTO_WMS_WAREHOUSE_INFO
    {
        [DataMember]
        public String WH_ORG_GID
        {
            get; set;
        }

        [DataMember]
        public String WH_ORG_NAME
        {
            get; set;
        }
        [DataMember]
        public String IS_SWITCH_BY_ORG
        {
            get; set;
        }
        [DataMember]
        public String USER_ID
        {
            get; set;
        }
        [DataMember]
        public String USERINFOID
        {
            get; set;
        }
        [DataMember]
        public String TTID
        {
            get; set;
        }
        [DataMember]
        public String WH_GID
        {
            get; set;
        }
        [DataMember]
        public String WH_ID
        {
            get; set;
        }
        [DataMember]
        public String WH_NAME
        {
            get; set;
        }
        [DataMember]
        public String IS_DEFAULT
        {
            get; set;
        }
        [DataMember]
        public String WH_SERVER
        {
            get; set;
        }
        [DataMember]
        public String WH_DATABASE
        {
            get; set;
        }
        [DataMember]
        public String WH_DB_LOGIN_ID
        {
            get; set;
        }
        [DataMember]
        public String WH_DB_LOGIN_PWD
        {
            get; set;
        }
        /// <summary>
        /// Nullable, so an absent port stays null rather than 0, unlike the int Port in
        /// DTO_EX_SYS_INFO.
        /// </summary>
        [DataMember]
        public Int32? WH_DB_PORT
        {
            get; set;
        }
        [DataMember]
        public String WH_DATABASE_TYPE
        {
            get; set;
        }
        [DataMember]
        public String WH_SCHEMA
        {
            get; set;
        }
        [DataMember]
        public String WH_ICON
        {
            get; set;
        }
        [DataMember]
        public String SHOW_TIME_ZONE
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF1
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF2
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF3
        {
            get; set;
        }
        /// <summary>
        /// Nullable decimal, so when no sequence number is set it stays null and any sort on it has
        /// to decide where nulls go.
        /// </summary>
        [DataMember]
        public Decimal? SEQ_NO
        {
            get; set;
        }

        [DataMember]
        public String BELONG_ORG_ID
        {
            get; set;
        }

        /// <summary>
        /// The UDF slots are split, 1 to 3 before SEQ_NO and 4 to 15 after BELONG_ORG_ID; with no
        /// Order values DataContractSerializer writes members alphabetically by name, so this split
        /// does not affect the serialized order, and WHCONFIGUDF10 sorts before WHCONFIGUDF2.
        /// </summary>
        [DataMember]
        public String WHCONFIGUDF4
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF5
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF6
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF7
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF8
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF9
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF10
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF11
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF12
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF13
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF14
        {
            get; set;
        }
        [DataMember]
        public String WHCONFIGUDF15
        {
            get; set;
        }
        [DataMember]
        public String WH_DB_CHARACTERSET
        {
            get; set;
        }
    }
}
