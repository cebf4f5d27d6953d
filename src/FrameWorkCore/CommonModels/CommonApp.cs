/*
 * Holds fixed string names as static readonly fields; nothing is set per instance.
 */
namespace Allevik.FrameWorkCore.CommonModels
{
    public class CommonApp
    {
        public CommonApp()
        {
         
        }
        /// <summary>
        /// Static readonly rather than const, so callers read these values from this assembly at
        /// run time and need no recompiling when one changes.
        /// </summary>
        public static readonly string PowerTMS5 = "PowerTMS5";
        public static readonly string LogManage = "LogManage";
        public static readonly string RoleManage = "RoleManage";
        public static readonly string MessageManage = "MessageManage";
        public static readonly string Support = "Support";

        public static readonly string TMS = "TMS";

        public static readonly string WMS = "WMS";

        public static readonly string Configration = "Configration";

        public static readonly string PostgreSQL = "PostgreSQL";

        public static readonly string SysID_AnalysisDB = "AnalysisDB";



    }
}
