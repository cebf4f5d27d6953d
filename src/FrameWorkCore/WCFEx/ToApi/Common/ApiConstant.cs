/*
 * Declares four named string key constants so that other code can share the same key text.
 */
namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common
{
    public class ApiConstant
    {
        public const string KEY_LU = "LU";
        public const string SSID_KEY = "ssid";
        public const string TRANSACTIONID_KEY = "TransactionId";
        public const string LANGUAGE_KEY = "Language";

    }
}
