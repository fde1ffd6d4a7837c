// Stand-in for the mPOS payment gateway the SDK posts to (the URLs in Constants), a plain HTTP server on
// loopback: dotnet run --project stubs/PayGateway -- http://127.0.0.1:8085/
// It reads the posted key=value pairs and answers JSON whose values are all strings: the echo of a
// 1002-1008 request, a PIN request for a swiped card without a PIN block, an approval, or a charge slip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace PayGateway
{
    public static class Gateway
    {
        private static int lastTxnId;

        public static void Main(string[] args)
        {
            HttpListener listener = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8085/");
            Console.WriteLine("PayGateway stand-in listening on " + listener.Prefixes.First());
            Serve(listener);
        }

        public static HttpListener Start(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return listener;
        }

        /// <summary>Answers requests until the listener is stopped.</summary>
        public static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                object answer = Answer(Fields(body));
                if (answer == null)
                {
                    context.Response.StatusCode = 400;
                }
                else
                {
                    byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(answer);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        private static Dictionary<string, string> Fields(string body)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int index = pair.IndexOf('=');
                if (index > 0)
                {
                    fields[pair.Substring(0, index)] = pair.Substring(index + 1);
                }
            }
            return fields;
        }

        private static object Answer(Dictionary<string, string> fields)
        {
            string method = Field(fields, "method");
            string cardData = Field(fields, "cardData");
            if (method == "createChargeslip")
            {
                string transactionId = Field(fields, "transactionId");
                return Reply(new Dictionary<string, string>
                {
                    ["message"] = "SUCCESS",
                    ["responseCode"] = "0000",
                    ["rrefNo"] = DateTime.Now.ToString("yyMMdd") + transactionId.PadLeft(6, '0'),
                    ["AuthCode"] = Field(fields, "AuthCode"),
                    ["acquirerName"] = "STAND-IN ACQUIRER",
                    ["transid"] = transactionId,
                    ["printData"] = "CHARGE SLIP|MID " + Field(fields, "mid") + "|TID " + Field(fields, "tid") + "|TXN " + transactionId + "|AUTH " + Field(fields, "AuthCode"),
                }, null);
            }
            if (method != "requestFromMPOSSDK")
            {
                return null;
            }
            if (cardData == "")
            {
                return Reply(new Dictionary<string, string>
                {
                    ["message"] = "SUCCESS",
                    ["responseCode"] = "0000",
                    ["requestType"] = Field(fields, "requestType"),
                    ["mid"] = Field(fields, "mid"),
                    ["tid"] = Field(fields, "tid"),
                    ["amount"] = Field(fields, "amount"),
                }, null);
            }
            if (Field(fields, "cardType") == "021" && Field(fields, "customField7") == "")
            {
                return Reply(new Dictionary<string, string> { ["message"] = "PIN REQUIRED", ["responseCode"] = "0001" }, null);
            }
            string txnId = Interlocked.Increment(ref lastTxnId).ToString();
            string authCode = txnId.PadLeft(6, '0');
            int end = cardData.IndexOf('=');
            string digits = end < 0 ? "" : new string(cardData.Substring(0, end).Where(char.IsDigit).ToArray());
            string issuerData = "";
            if (Field(fields, "cardType") == "051")
            {
                // The issuer's answer to the card's cryptogram (9F26): authentication data, then response code "00".
                string arqc = cardData.Split(',').Select(tag => tag.Split('|')).First(tag => tag[0] == "9F26")[1];
                issuerData = arqc + "3030NN3030";
            }
            return Reply(new Dictionary<string, string>
            {
                ["message"] = "SUCCESS",
                ["responseCode"] = "0000",
                ["authCode"] = authCode,
                ["pan"] = digits.Length > 4 ? new string('X', digits.Length - 4) + digits.Substring(digits.Length - 4) : "",
                ["pinBlock"] = Field(fields, "customField7"),
                ["signatureRequired"] = "false",
                ["txnId"] = txnId,
                ["issuerData"] = issuerData,
                ["printData"] = "SALE|MID " + Field(fields, "mid") + "|TID " + Field(fields, "tid") + "|AUTH " + authCode,
                ["version"] = "V2",
                ["originatedTransactionId"] = txnId,
                ["dealerId"] = Field(fields, "mid"),
                ["dealerSubId"] = Field(fields, "tid"),
                ["invoiceNumber"] = txnId.PadLeft(6, '0'),
            }, Guid.NewGuid().ToString("N"));
        }

        private static string Field(Dictionary<string, string> fields, string key)
        {
            return fields.TryGetValue(key, out string value) ? value : "";
        }

        private static object Reply(Dictionary<string, string> result, string newToken)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>
            {
                ["StatusCode"] = "0",
                ["StatusMessage"] = "SUCCESS",
                ["result"] = new[] { result },
            };
            if (newToken != null)
            {
                reply["newToken"] = newToken;
            }
            return reply;
        }
    }
}
