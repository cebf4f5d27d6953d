/*
 * Data contract describing an external system: identity fields, display fields such as name, URL,
 * open mode, icon and sort order, and database connection fields such as user, password, instance,
 * name, host, port, type, version, character set and schema. Every property is a [DataMember].
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 外部系统登录
    /// </summary>
    [Serializable]
    [DataContract]
    public class DTO_EX_SYS_INFO
    {
        [DataMember]
        public String ExSysID
        {
            get; set;
        }
        [DataMember]
        public String SysID
        {
            get; set;
        }
        [DataMember]
        public String ExSysName
        {
            get; set;
        }
        [DataMember]
        public String SysUrl
        {
            get; set;
        }
        [DataMember]
        public String OpenMode
        {
            get; set;
        }
        [DataMember]
        public String SysMICon
        {
            get; set;
        }
        /// <summary>
        /// All database fields are plain strings with no defaults, so each is null until assigned.
        /// </summary>
        [DataMember]
        public String DBUser
        {
            get; set;
        }
        [DataMember]
        public String DBPwd
        {
            get; set;
        }
        [DataMember]
        public String OracleInstance
        {
            get; set;
        }
        [DataMember]
        public String DBName
        {
            get; set;
        }
        [DataMember]
        public String DBIP
        {
            get; set;
        }
        [DataMember]
        public String DBType
        {
            get; set;
        }
        /// <summary>
        /// SortID and Port are non-nullable ints, so values never set travel as 0 rather than null.
        /// </summary>
        [DataMember]
        public int SortID
        {
            get; set;
        }
        [DataMember]
        public int Port
        {
            get; set;
        }
        /// <summary>
        /// 数据库版本
        /// </summary>
        [DataMember]
        public String DbVersion
        {
            get; set;
        }
        /// <summary>
        /// 字符集
        /// </summary>
        [DataMember]
        public String CharacterSet
        {
            get; set;
        }

        /// <summary>
        /// oracle数据库schema
        /// </summary>
        [DataMember]
        public String DbSchema
        {
            get; set;
        }
    }
}
