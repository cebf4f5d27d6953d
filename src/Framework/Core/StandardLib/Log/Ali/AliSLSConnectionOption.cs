/*
 * Parses a semicolon-separated Aliyun log connection string into endpoint, key, secret and an
 * optional project, and can also read per-store settings from an XML node. Both GetOption
 * overloads go through getOption, which validates the first three parts and also returns the split
 * array so callers can read the extra parts.
 */
using System;
using System.Linq;
using System.Xml;

namespace Allevik.Framework.Core.StandardLib.Log.Ali
{
    /// <summary>
    /// 阿里 SLS 连接配置
    /// </summary>
	public class AliSLSConnectionOption
    {
        /// <summary>
        /// 访问点
        /// </summary>
        public string EndPoint { get; set; }

        /// <summary>
        /// 链接的 key
        /// </summary>
        public string AccessKey { get; set; }

        /// <summary>
        /// 链接的 key 秘钥
        /// </summary>
        public string AccessSecret { get; set; }

        /// <summary>
        /// 链接的项目名称
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// 容器信息日志仓储配置
        /// </summary>
        public SLSLogStoreConfig LogInfo { get; set; }

        /// <summary>
        /// 请求日志仓储配置
        /// </summary>
        public SLSLogStoreConfig LogRequest { get; set; }

        /// <summary>
        /// 业务日志仓储配置
        /// </summary>
        public SLSLogStoreConfig LogBusiness { get; set; }

        /// <summary>
        /// 重载了ToString方法。
        /// </summary>
        /// <returns>输出的字符窜。</returns>
        public override string ToString()
        {
            // Rebuilds the four-part form endPoint;accessKey;accessSecret;projectName that
            // AliLogClient parses. A null ProjectName leaves the last part empty.
            return $"{EndPoint};{AccessKey};{AccessSecret};{ProjectName}";
        }
        /// <summary>
		/// 获取阿里SLS配置信息
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		public static AliSLSConnectionOption GetOption(string connectionString)
        {
            var (mOption, mParameters) = getOption(connectionString);
            // The project name is optional, so ep;key;secret leaves it null, and an empty fourth
            // part is ignored.
            if (mParameters.Length >= 4 && !string.IsNullOrEmpty(mParameters[3]))
            {
                mOption.ProjectName = mParameters[3];
            }
            return mOption;
        }

        /// <summary>
        /// 获取阿里SLS配置信息
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="configuration">配置信息</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static AliSLSConnectionOption GetOption(string connectionString, XmlNode configuration)
        {
            // This overload never copies the fourth part into ProjectName. Project names here come
            // from the store entries in the XML.
            var (mOption, mParameters) = getOption(connectionString);
            var mLogInfo = configuration.SelectSingleNode("LogInfo");
            var mLogRequest = configuration.SelectSingleNode("LogRequest");
            var mLogBusiness = configuration.SelectSingleNode("LogBusiness");

            // The LogInfo and LogRequest child nodes are required. LogBusiness is optional and
            // stays null when it is absent.
            if (mLogInfo == null)
                throw new ArgumentException($"没有指定LogInfo的SLS配置");
            if (mLogRequest == null)
                throw new ArgumentException($"没有指定LogRequest的SLS配置");

            // Each node that is read must carry both the LogStoreName and ProjectName attributes,
            // because their Value is read directly.
            mOption.LogInfo = new SLSLogStoreConfig
            {
                LogStoreName = mLogInfo.Attributes["LogStoreName"].Value,
                ProjectName = mLogInfo.Attributes["ProjectName"].Value
            };
            mOption.LogRequest = new SLSLogStoreConfig
            {
                LogStoreName = mLogRequest.Attributes["LogStoreName"].Value,
                ProjectName = mLogRequest.Attributes["ProjectName"].Value
            };
            if (mLogBusiness != null)
            {
                mOption.LogBusiness = new SLSLogStoreConfig
                {
                    LogStoreName = mLogBusiness.Attributes["LogStoreName"].Value,
                    ProjectName = mLogBusiness.Attributes["ProjectName"].Value
                };
            }
            return mOption;
        }

        /// <summary>
        /// 包含一个内部的解析连接字符窜方法 避免重复解析
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static (AliSLSConnectionOption, string[] parameters) getOption(string connectionString)
        {
            // Both GetOption overloads pass these exceptions on unchanged.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString), "阿里云日志服务器连接字符串不能为空！！");
            }

            var parameters = connectionString.Split(';');
            // Fewer than three parts, or an empty one among them, is rejected here.
            if (parameters.Length < 3 || parameters.Take(3).Any(item => string.IsNullOrEmpty(item)))
            {
                throw new ArgumentException("连接字符串至少要有，EndPoint，AccessKey，AccessSecret三部分！！", nameof(connectionString));
            }

            AliSLSConnectionOption option = new AliSLSConnectionOption()
            {
                EndPoint = parameters[0],
                AccessKey = parameters[1],
                AccessSecret = parameters[2]
            };
            // Parts after the third are not read here. They are returned alongside the option so
            // that callers can use them.
            return (option, parameters);
        }
    }

    /// <summary>
    /// SLS的日志仓储内容
    /// </summary>
    public class SLSLogStoreConfig
    {
        /// <summary>
        /// 存储名称
        /// </summary>
        public string LogStoreName { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }
    }
}
