/*
 * Writes a per-day debug log of request, response and error text, and converts hex strings to
 * characters. Both static methods catch their own failures and print them to the console instead
 * of throwing. The instance fields hold transaction response values.
 */
using System;
using System.Linq;
using System.IO;


namespace TelveLix
       {
    class Utility
    {

        /// <summary>
        /// This Method will Create Log files for debugging .
        /// </summary>
        /// <param name="inReq">The Request string</param>
        /// <param name="inRsp">The response string</param>
        /// <param name="inException">The exception error</param>
        public static void create_Log(String inReq, String inRsp, String inException)
        {
            StreamWriter objLog;
            FileStream objFileStream = null;
            DirectoryInfo objDir = null;
            string dir;

            try
            {
                dir = Directory.GetCurrentDirectory();

                // The constant is appended to the working directory and the date is formatted
                // month-day-year, so each calendar day gets its own file, and later calls that day
                // append to it.
                string CIVICLogFilePath = dir + Constants.LOG_FILE_DIRECTORY + DateTime.Today.ToString("MM-dd-yyyy") + ".txt";

                System.IO.FileInfo objFile = new System.IO.FileInfo(CIVICLogFilePath);
                objDir = new DirectoryInfo(objFile.DirectoryName);
                if (!objFile.Exists)
                {
                    objDir.Create();
                }

                if (!objFile.Exists)
                {
                    objFileStream = objFile.Create();
                }
                else
                {
                    objFileStream = new FileStream(CIVICLogFilePath, FileMode.Append);
                }


                objLog = new StreamWriter(objFileStream);

                objLog.WriteLine(System.DateTime.Now);
                objLog.WriteLine("PostData :{0}", inReq);
                objLog.WriteLine("Response :{0}", inRsp);


                // A null inException is not equal to "", so it still writes a "System Error :"
                // line with empty text.
                if (inException != "")
                {
                    objLog.WriteLine("System Error :{0}", inException);
                }
                objLog.WriteLine();
                // Closing the writer flushes it and closes the underlying file stream.
                objLog.Close();
                Console.WriteLine("SDK::Utility:: Log created successfully");
            }
            catch (Exception e)
            {
                Console.WriteLine("SDK::Utility::"+e.Message);
            }

        }

        public  static string ConvertHexToASCII(string hexString)
        {
            try
            {
                string ascii = string.Empty;

                // Reads two hex digits per step: "4142" gives 0x41 and 0x42, producing "AB". Empty
                // input returns an empty string.
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    String hs = string.Empty;
                    hs = hexString.Substring(i, 2);
                    uint decval = System.Convert.ToUInt32(hs, 16);
                    // Values above 0x7F become the Unicode character with that code, so the output
                    // is not limited to ASCII.
                    char character = System.Convert.ToChar(decval);
                    ascii += character;
                }
                return ascii;

            }
            catch (Exception e)
            {
                // An odd length makes the last Substring throw, and a non-hex digit makes ToUInt32
                // throw; either way the partial result is dropped and "" is returned.
                Console.WriteLine(e.Message);
            }

            return string.Empty;
        }



        

        #region Global Variables
        /// <summary>
        /// These are instance fields, unlike the static methods, so each Utility object has its own
        /// copy, starting empty.
        /// </summary>
        public  String StatusMessage = "";
        public  string StatusCode = "";
        public  String responsecode = "";
        public  String message = "";
        public  String cardHolderName = "";
        public  String AuthCode = "";
        public  String signatureRequired = "";
        public  String issuerData = "";
        public  String pinEncryptKey = "";
        public  String pinBlock = "";
        public  String txnId = "";
        public  String transactionDateTime = "";
        public  String panNumber = "";
        public  string flagParse = "";
        #endregion

       
    }


}
