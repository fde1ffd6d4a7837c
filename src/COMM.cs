/*
 * Posts a text body to a URL over HTTP(S) and returns the response body as a string, echoing the
 * URL, request and response to the console. Send_Receive catches all failures and returns an empty
 * string, while send_receive_PRE_PROD lets exceptions reach its caller. Send_Receive registers
 * ValidateServerCertificate as the process-wide ServicePointManager callback, so after it has run,
 * that check also governs later HTTPS requests in the process, including those from
 * send_receive_PRE_PROD.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace TelveLix
{
    internal class COMM
    {
        public static string Send_Receive(string inData, string destURL)
        {
            Stream objStream = null;
            StreamReader objStreamReader = null;
            // Starts empty so that a failure before the body is fully read returns "" to the
            // caller.
            string responseString = "";
            try
            {                
                Console.WriteLine("SDK(COMM)::Destination URL -" + destURL);
                Console.WriteLine("SDK(COMM)::Sending Request..");
                Console.WriteLine(inData);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destURL);
                request.Method = "POST";
                request.ContentType = "text/plain";
                request.Proxy = WebRequest.DefaultWebProxy;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                // ServicePointManager's callback is static, so this handler applies to every
                // HttpWebRequest in the process, not just this request.
                ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
                byte[] sentData = Encoding.UTF8.GetBytes(inData);
                // ContentLength is the UTF-8 byte count, not the character count; "é" is one
                // character but two bytes.
                request.ContentLength = sentData.Length;
                Stream sendStream = request.GetRequestStream();
                sendStream.Write(sentData, 0, sentData.Length);
                // GetResponse throws WebException for error HTTP statuses, so such replies end in
                // the catch and yield "".
                WebResponse webResponse = request.GetResponse();
                objStream = webResponse.GetResponseStream();
                objStreamReader = new StreamReader(objStream);
                responseString = objStreamReader.ReadToEnd();
                objStream.Dispose();
                objStreamReader.Dispose();

            }

            catch (Exception e)
            {                
                // The exception is swallowed after printing its message, and execution continues
                // to the response echo below.
                Console.WriteLine("SDK(COMM)::Communication Error -" + e.Message);
            }
            Console.WriteLine("SDK(COMM)::Received Response..");
            Console.WriteLine(responseString);
            return responseString;
        }

        /// <summary>
        /// Accepts the certificate when there are no policy errors and rejects it on a name
        /// mismatch or a missing certificate. For other errors it rebuilds the chain with online
        /// revocation checking and rejects it if that fails. If every chain status entry is
        /// RevocationStatusUnknown, no rebuild happens and the certificate is accepted.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool result = true;
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != SslPolicyErrors.None)
                {
                    return false;
                }

                for (int i = 0; i < chain.ChainStatus.Length; i++)
                {
                    // Entries that only report unknown revocation are skipped; each other entry
                    // triggers a rebuild, so two such entries mean two rebuilds.
                    if (chain.ChainStatus[i].Status != X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                        chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                        chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 1, 0);
                        // Unknown revocation is tolerated at every level, so the rebuild fails
                        // only on other problems such as a revoked or untrusted certificate.
                        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown | X509VerificationFlags.IgnoreRootRevocationUnknown;
                        bool chainIsValid = chain.Build((X509Certificate2)certificate);
                        if (!chainIsValid)
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Send Data to PRE PROD Server
        /// </summary>
        /// <param name="inData">The request data</param>
        /// <param name="destURL">The destination URL</param>
        /// <returns>The response string</returns>
        public static string send_receive_PRE_PROD(string inData, string destURL)
        {            
            Console.WriteLine("SDK(COMM-PRE-PROD)::Destination URL -" + destURL);


            byte[] sentData = System.Text.Encoding.UTF8.GetBytes(inData);

            WebRequest request = WebRequest.Create(destURL);
            request.Method = "POST";

            request.ContentType = "application/json";
            request.ContentType = "text/plain";
            request.Proxy = WebRequest.DefaultWebProxy;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Proxy.Credentials = CredentialCache.DefaultCredentials;
            request.ContentLength = sentData.Length;
            System.IO.Stream sendStream = request.GetRequestStream();

            sendStream.Write(sentData, 0, sentData.Length);

            // With no try/catch, network, TLS and HTTP-status failures propagate to the caller as
            // exceptions.
            System.Net.WebResponse webResponse = request.GetResponse();

            System.IO.Stream receiveStream = webResponse.GetResponseStream();

            System.IO.StreamReader sr = new System.IO.StreamReader(receiveStream);

            string Result = sr.ReadToEnd();
            return Result;
        }
    }
}
