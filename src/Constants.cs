/*
 * Holds the gateway endpoints for four environments, the relative log path used by
 * Utility.create_Log, and a timeout message.
 */
namespace TelveLix
{
    class Constants
    {
        public Constants() { }
        /// <summary>
        /// Each URL ends in "&amp;", so further query parameters can be appended directly.
        /// </summary>
        public static string MPOS_CIV_SERVER_URL = "http://203.0.113.10:9090/webaxn/plugin?plugin=ipru&";
        public static string MPOS_ST_SERVER_URL = "https://sit.paygateway.example/webaxn/plugin?plugin=ipru&"; 
        public static string MPOS_PRE_PROD_SERVER_URL = "https://test.paygateway.example/webaxn/plugin?plugin=ipru&";
        public static string MPOS_PROD_SERVER_URL = "https://mpos.paygateway.example/webaxn/plugin?plugin=ipru&";        
        public static string LOG_FILE_DIRECTORY = "\\\\NormeVan\\\\Log\\\\WindowsSDKlogs-";
        public static  string ERROR_MSG_TIME_OUT = "TIMED OUT. Please try again later.";
    }
}
