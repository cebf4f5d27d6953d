using Allevik.Framework.Core.StandardLib.CommonModels;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi;
using System;
using System.Collections.Generic;
using System.Data;

namespace Allevik.Framework.Core.StandardLib.InternalIOC
{
    /// <summary>
    /// 标准工具类，使用标准类的作用是分离Framework类与QTMS全业务领域类
    /// </summary>    
    public interface IStandardTool
    {
        /// <summary>
        /// 读取AppSetting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string GetAppSetting(string name);
        /// <summary>
        /// 读取AppSetting
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        string this[string name] { get; }

        /// <summary>
        /// 指定列是否为日期格式
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        bool IsDateTimeColumnType(DataColumn column);

        /// <summary>
        /// 解释获取主键字段
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="objecttype"></param>
        /// <param name="dicPrimaryfield"></param>
        /// <returns></returns>
        List<string> GetPrimaryKeyListBySetting(object obj, Type type, string objecttype, Dictionary<string, string> dicPrimaryfield);

        /// <summary>
        /// 解释主键集合
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="type"></param>
        /// <param name="objecttype"></param>
        /// <param name="dicKeyfield"></param>
        /// <returns></returns>
        List<string> GetKeyListBySetting(object obj, Type type, string objecttype, Dictionary<string, string> dicKeyfield);

        /// <summary>
        /// 获取数据导入模板定义
        /// </summary>
        /// <param name="importType"></param>
        /// <returns></returns>
        List<QtImportSetting> GetImportSetting(string importType);

        /// <summary>
        /// 获取资料导入表的模板id
        /// </summary>
        /// <returns></returns>
        string GetImportTemplateID();

        /// <summary>
        /// 获取当前微服务的系统ID
        /// </summary>
        /// <returns></returns>
        string GetCurrentSysId();

        /// <summary>
        /// 通过Key获取配置数据库信息
        /// 如果配置中心配置了数据库配置信息， 配置中心优先
        /// </summary>
        /// <param name="name">数据库配置 Key ，对应 ef.config datasource name and dbcontext name</param> 
        /// <param name="isThrowExceptionOnNull">是否抛出异常</param> 
        /// <returns></returns>
        DbInfo GetDbInfoByName(string name, bool isThrowExceptionOnNull = true);

        /// <summary>
        /// 获取配置中心的API配置信息
        /// </summary>
        /// <param name="serverNamespace">配置中心中设置的服务器区别string</param>
        /// <returns></returns>
        RemotingConfigView GetApisUrlFromConfigCenter(string serverNamespace);

        /// <summary>
        /// 读取配置中心的XML配置
        /// Our Qt config service.  Configurations can be stored in namespace,group,dataid
        /// </summary>
        /// <param name="dataId">split by ".", eg:Warehouse.Service2.WebApi.Entities_Order.AsnOrder.config.</param>
        /// <param name="groupName">no allowed to enter(only Qt system belong to this service)</param>
        /// <param name="configString">the result</param>
        /// <returns></returns>
        bool ReadQtConfigFromConfigCenter(string dataId, string groupName, out string configString);
    }
}
