/*
 * Connects a host application, a card-reader device and a payment server, and returns each outcome
 * as a one-line JSON string. doTransaction checks its input and picks a server URL. For request
 * types 1002 to 1008 it posts a form-encoded body and returns the reply. For 1001 it connects the
 * device and asks it to read a card. Device results arrive later in ProcessResponse, which builds
 * the card request, may ask the device for a PIN or pass issuer data back to the chip, and calls
 * CreateChargeSlip after an approval. Static and instance fields carry merchant data, the URL,
 * track data and flags from doTransaction into those callbacks. Results reach the host through the
 * static cal_response listener, which must be set through onResponse first.
 */
namespace TelveLix
{
    using KanhaJioPayLibray.KanhaJioPayApi;
    using KanhaJioPayLibray.Requests;
    using KanhaJioPayLibray.Responses;
    using NetServ.Net.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// The device SDK reaches this class through IDeviceResponseListener, because doTransaction and
    /// getDongleId pass `this` to RegisterListener. Device events therefore arrive at the same
    /// object whose fields those calls filled in. Callbacks that land on another instance would not
    /// see its destURL, trackData or flags.
    /// </summary>
    public class PlugNPlay : IDeviceResponseListener
    {
        /// <summary>
        /// Holds the mid of the most recent doTransaction call. Being static, it is shared by every
        /// instance and overwritten by each call. ProcessResponse and the GETPIN branch read it
        /// again when they build the card request.
        /// </summary>
        private static string getmid;
        /// <summary>
        /// Holds the tid of the most recent doTransaction call. It is sent in the card request, in
        /// the PIN request and in the charge-slip request.
        /// </summary>
        private static string gettid;
        /// <summary>
        /// Holds the amount of the most recent doTransaction call, copied before the request type
        /// is checked.
        /// </summary>
        private static string getamount;
        /// <summary>
        /// Holds the caller's data string of the most recent call. It is sent again in the data=
        /// field of every device-driven server request.
        /// </summary>
        private static string getdata;
        private static string res;
        private static string logFilePath;
        /// <summary>
        /// Set to true when the server answers a swiped or fallback card with 0001 or 0002.
        /// ProcessResponse then returns early, without reporting or disconnecting, and the GETPIN
        /// branch finishes the transaction. doTransaction resets it to false for each 1001 call.
        /// </summary>
        private bool flagPIN;
        /// <summary>
        /// When true, the ACTIVE_FIRMWARE_INFO_RESPONSE branch passes the serial number to
        /// cal_response. It is set by the SET_CONTACT_PUBLIC_KEY_LIST step of the chain that
        /// getDongleId starts.
        /// </summary>
        private bool flagGetDongleID;
        /// <summary>
        /// Set to true by a fallback read and reset for each 1001 call. It is concatenated into the
        /// form body as a C# bool, so the server sees "fallback=True" or "fallback=False", with a
        /// capital first letter.
        /// </summary>
        private bool flagFALLBACK;
        /// <summary>
        /// Holds the device handle, fetched through GetInstance by doTransaction (1001) and
        /// getDongleId. It is set to null after the device is disconnected at the end of a
        /// transaction, so a later device request first needs one of those calls again.
        /// </summary>
        private KanhaJioPay kanhaObj;
        /// <summary>
        /// The host's result listener. It is static, so the most recent onResponse call on any
        /// instance decides where every asynchronous result goes.
        /// </summary>
        public static IMPOS cal_response;
        /// <summary>
        /// Holds the shared object that getInstance creates on first use.
        /// </summary>
        private static PlugNPlay instance;
        /// <summary>
        /// Holds the last form body sent to the server. It is overwritten at each step: the card
        /// request, the PIN request and the charge slip. It is passed through MaskLogData before it
        /// is logged.
        /// </summary>
        private string postData = "";
        /// <summary>
        /// Holds the last raw server reply or the last JSON built here. doTransaction returns it
        /// for 1001 without changing it first.
        /// </summary>
        private string rspData = "";
        /// <summary>
        /// The server URL chosen in doTransaction. It is reused by ProcessResponse and
        /// CreateChargeSlip for every later request in the same transaction.
        /// </summary>
        private string destURL = "";
        /// <summary>
        /// Holds the serial number from a READ_ALL result or from device info. getDongleId stores
        /// an exception message here when its calls throw.
        /// </summary>
        private string dongserialno = "";
        /// <summary>
        /// Holds the swiped track data and its KSN, kept so the GETPIN branch can resend them with
        /// the PIN. That branch clears both after building its body.
        /// </summary>
        private string trackData = "";
        private string trackKSN = "";
        /// <summary>
        /// Holds the message and code of the last error response built here. The failure branch
        /// only assigns them for the device codes it recognises.
        /// </summary>
        private string errorMsg = "";
        private string errorCode = "";

        /// <summary>
        /// Creates the object on the first call and returns that same object afterwards. The
        /// constructor is still public, so other instances can be created directly.
        /// </summary>
        public static PlugNPlay getInstance()
        {
            if (instance == null)
            {
                instance = new PlugNPlay();
            }
            return instance;
        }

        /// <summary>
        /// Stores the host's listener in the static cal_response. Every result from
        /// ProcessResponse, the no-device 1001 result and the 1001 exception text are delivered
        /// through it, so it must be set before a 1001 call.
        /// </summary>
        public void onResponse(IMPOS response)
        {
            cal_response = response;
        }

        /// <summary>
        /// For validation errors and for request types 1002 to 1008, the JSON result is returned
        /// directly. For 1001 the outcome arrives later through cal_response. The value returned in
        /// that case is whatever rspData already held, which is "" on a fresh instance. Any
        /// exception not caught inside the 1001 block becomes a "System Error" result with code
        /// 9999.
        /// </summary>
        public string doTransaction(string data, string mid, string tid, string amount, string requestType, string ENVIRONMENT, string othreURL)
        {
            Console.WriteLine("SDK:: doTransaction invoked");
            try
            {
                // Requires data, mid, tid and ENVIRONMENT to be non-empty. A null argument passes
                // this check, because null == "" is false. amount is checked later, and only for
                // 1001 and 1004.
                if (((data == "") || (mid == "")) || ((tid == "") || (ENVIRONMENT == "")))
                {
                    // The error result has the same shape as every other JSON built in this file.
                    // It is a StatusCode and StatusMessage, plus a "result" array holding one
                    // object with "message" and "responseCode", left empty here.
                    this.errorMsg = "Please pass the mandatory fields";
                    JsonArray results = new JsonArray();
                    JsonObject jsonResponse = new JsonObject();
                    jsonResponse.Add("StatusCode", "0");
                    jsonResponse.Add("StatusMessage", "success message 0");
                    jsonResponse.Add("result", results);
                    JsonObject jsonResult = new JsonObject();
                    results.Add(jsonResult);
                    jsonResult.Add("message", this.errorMsg);
                    jsonResult.Add("responseCode", "");
                    // writer is reassigned before ToString is called, so only the
                    // IndentedJsonWriter output is used. Line breaks and tabs are then removed, in
                    // that order, which makes the JSON a single line.
                    IJsonWriter writer = new JsonWriter();
                    jsonResponse.Write(writer);
                    writer = new IndentedJsonWriter();
                    jsonResponse.Write(writer);
                    this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                    Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                    return this.rspData;
                }
                // These values are copied into statics before the request type is checked, so even
                // an invalid type overwrites what a pending device transaction would later send.
                getmid = mid;
                gettid = tid;
                getamount = amount;
                getdata = data;
                // A non-empty othreURL is used as given. If it is null or "", the URL comes from
                // the environment name through getURL, which falls back to the testing constant
                // for unknown names.
                this.destURL = string.IsNullOrEmpty(othreURL) ? this.getURL(ENVIRONMENT) : othreURL;
                // Type 1001 is the only path that uses the device. The others build a server
                // request directly.
                if (requestType == "1001")
                {
                    Console.WriteLine("SDK:: Request Type :-" + requestType);
                    // Registering `this` makes the device's later READ_ALL, GETPIN and failure
                    // events come back to this instance's ProcessResponse.
                    this.kanhaObj = KanhaJioPay.GetInstance();
                    this.kanhaObj.RegisterListener(this);
                    // The empty-amount check comes after registration and returns a plain string
                    // rather than JSON. The listener stays registered.
                    if (amount == "")
                    {
                        return "Amount should not be empty";
                    }
                    // Clears both flags so state left by a previous PIN or fallback transaction
                    // does not affect the new read.
                    this.flagPIN = false;
                    this.flagFALLBACK = false;
                    try
                    {
                        // An open session is disconnected and then reconnected, so each card read
                        // starts on a fresh connection.
                        if (this.kanhaObj.IsConnected())
                        {
                            Console.WriteLine("SDK:: kanhaObj.IsConnected()- Detected");
                            this.kanhaObj.Disconnect();
                            Console.WriteLine("SDK:: kanhaObj.Disconnect()- Occured");
                        }
                        this.kanhaObj.Connect();
                        if (this.kanhaObj.IsConnected())
                        {
                            Console.WriteLine("SDK:: kanhaObj is connected");
                            // Asks the device to read a card for the given amount, with a TimeOut
                            // of "60". The result is handled in ProcessResponse's READ_ALL branch,
                            // or its failure branch.
                            ReadAllRequest request = new ReadAllRequest();
                            request.Amount = amount;
                            request.TimeOut = "60";
                            this.kanhaObj.SendRequest(RequestType.READ_ALL, request);
                        }
                        else
                        {
                            // If Connect leaves the device unconnected, error 5100 goes to the
                            // listener rather than to the return value. doTransaction still
                            // returns the existing rspData afterwards.
                            this.errorMsg = "No device detected. Please turn ON the device or check USB connection and retry";
                            this.errorCode = "5100";
                            JsonArray results = new JsonArray();
                            JsonObject jsonResponse = new JsonObject();
                            jsonResponse.Add("StatusCode", "0");
                            jsonResponse.Add("StatusMessage", "success message 0");
                            jsonResponse.Add("result", results);
                            JsonObject jsonResult = new JsonObject();
                            results.Add(jsonResult);
                            jsonResult.Add("message", this.errorMsg);
                            jsonResult.Add("responseCode", this.errorCode);
                            IJsonWriter writer = new JsonWriter();
                            jsonResponse.Write(writer);
                            writer = new IndentedJsonWriter();
                            jsonResponse.Write(writer);
                            this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                            Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                            cal_response.onResponse(this.rspData);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The exception text and the hint are joined with no separator and sent to
                        // the listener. The method then returns "", so the outer catch is not
                        // reached.
                        cal_response.onResponse(exception.Message + "Please Check Your Device Connection");
                        Console.WriteLine(exception.Message + "Please Check Your Device Connection");
                        return "";
                    }
                }
                else if (requestType == "1002")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // For 1002 the amount field is always sent empty, whatever the caller passed.
                    this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=&requestType=" + requestType;
                }
                else if (requestType == "1003")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // Same body as 1002, apart from the requestType value.
                    this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=&requestType=" + requestType;
                }
                else if (requestType == "1004")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // 1004 is the only server-only type that refuses an empty amount. Like 1001,
                    // it returns a plain string, not JSON.
                    if (amount != "")
                    {
                        this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=" + amount + "&requestType=" + requestType;
                    }
                    else
                    {
                        return "Amount should not be empty";
                    }
                }
                else if (requestType == "1005")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // Same body as 1002, apart from the requestType value.
                    this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=&requestType=" + requestType;
                }
                else if (requestType == "1006")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // 1006 sends the caller's amount, even when it is empty.
                    this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=" + amount + "&requestType=" + requestType;
                }
                else if (requestType == "1007")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // Same body as 1002, apart from the requestType value.
                    this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=&requestType=" + requestType;
                }
                else if (requestType == "1008")
                {
                    Console.WriteLine("SDK:: Request Type=" + requestType);
                    // Same body as 1002, apart from the requestType value.
                    this.postData = "method=requestFromMPOSSDK&data=" + data + "&mid=" + mid + "&tid=" + tid + "&amount=&requestType=" + requestType;
                }
                else
                {
                    // An unknown request type is answered before anything is sent, with an empty
                    // responseCode.
                    this.errorMsg = "Invalid Request Type code";
                    JsonArray results = new JsonArray();
                    JsonObject jsonResponse = new JsonObject();
                    jsonResponse.Add("StatusCode", "0");
                    jsonResponse.Add("StatusMessage", "success message 0");
                    jsonResponse.Add("result", results);
                    JsonObject jsonResult = new JsonObject();
                    results.Add(jsonResult);
                    jsonResult.Add("message", this.errorMsg);
                    jsonResult.Add("responseCode", "");
                    IJsonWriter writer = new JsonWriter();
                    jsonResponse.Write(writer);
                    writer = new IndentedJsonWriter();
                    jsonResponse.Write(writer);
                    this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                    Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                    return this.rspData;
                }
                // 1001 skips this block, because its server traffic happens later in
                // ProcessResponse.
                if (requestType != "1001")
                {
                    // The reply is logged next to the masked body. An empty reply is replaced by a
                    // timeout result with code 9999. Any other reply is returned unchanged,
                    // without parsing.
                    this.rspData = COMM.Send_Receive(this.postData, this.destURL);
                    Utility.create_Log(MaskLogData(this.postData), this.rspData, "");
                    if (this.rspData == "")
                    {
                        JsonArray results = new JsonArray();
                        JsonObject jsonResponse = new JsonObject();
                        jsonResponse.Add("StatusCode", "0");
                        jsonResponse.Add("StatusMessage", "success message 0");
                        jsonResponse.Add("result", results);
                        JsonObject jsonResult = new JsonObject();
                        results.Add(jsonResult);
                        jsonResult.Add("message", Constants.ERROR_MSG_TIME_OUT);
                        jsonResult.Add("responseCode", "9999");
                        IJsonWriter writer = new JsonWriter();
                        jsonResponse.Write(writer);
                        writer = new IndentedJsonWriter();
                        jsonResponse.Write(writer);
                        this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                        Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                    }
                }
                // Returns the server reply for 1002 to 1008. For 1001 this is the earlier rspData,
                // as described above the method.
                return this.rspData;
            }
            catch (Exception exception)
            {
                // Catch-all result: "System Error" with code 9999, returned to the caller.
                // postData may still hold the previous request's body when the exception came
                // before it was rebuilt, and that body is what gets logged.
                JsonArray results = new JsonArray();
                JsonObject jsonResponse = new JsonObject();
                jsonResponse.Add("StatusCode", "0");
                jsonResponse.Add("StatusMessage", "success message 0");
                jsonResponse.Add("result", results);
                JsonObject jsonResult = new JsonObject();
                results.Add(jsonResult);
                jsonResult.Add("message", "System Error");
                jsonResult.Add("responseCode", "9999");
                IJsonWriter writer = new JsonWriter();
                jsonResponse.Write(writer);
                writer = new IndentedJsonWriter();
                jsonResponse.Write(writer);
                this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                Console.WriteLine("SDK:: " + exception.Message);
                Utility.create_Log(MaskLogData(this.postData), this.rspData, exception.Message);
                return this.rspData;
            }
        }

        /// <summary>
        /// Starts a chain of device commands, each sent from ProcessResponse when the previous
        /// reply arrives: GET_DONGLE_ID, CLEAR_CONTACT_PUBLIC_KEY_LIST, CLEAR_EMV_APPLICATION_LIST
        /// with the AID list, SET_CONTACT_PUBLIC_KEY_LIST with the key list, then
        /// ACTIVE_FIRMWARE_INFO_RESPONSE. The serial number reaches cal_response only at the end of
        /// that chain. The method itself returns nothing.
        /// </summary>
        public void getDongleId()
        {
            Console.WriteLine("SDK:: Request Type=getDongleId");
            try
            {
                this.kanhaObj = KanhaJioPay.GetInstance();
                this.kanhaObj.RegisterListener(this);
                // The session is reset the same way as for 1001. If Connect does not succeed,
                // nothing is sent and the listener is never called.
                if (this.kanhaObj.IsConnected())
                {
                    this.kanhaObj.Disconnect();
                }
                this.kanhaObj.Connect();
                if (this.kanhaObj.IsConnected())
                {
                    this.kanhaObj.SendRequest(RequestType.GET_DONGLE_ID, null);
                }
            }
            catch (Exception exception)
            {
                // The exception text is stored in dongserialno but not sent to the listener.
                Console.WriteLine("SDK:: " + exception.Message);
                this.dongserialno = exception.Message;
            }
        }

        /// <summary>
        /// Device callback that handles "success" and "failure" categories and ignores any other
        /// category. Success events are then routed by request type. A READ_ALL event drives the
        /// server round trips and the charge slip. GETPIN finishes a PIN transaction. The other
        /// types step through the chain that getDongleId starts. Any exception is turned into a
        /// "System Error" 9999 result for the listener.
        /// </summary>
        public void ProcessResponse(DeviceResponse respObj)
        {
            // Every output field starts as "", so a field the server does not send stays empty in
            // the JSON built later.
            string statusCode = "";
            string statusMessage = "";
            string authCode = "";
            string responseCode = "";
            string message = "";
            string pan = "";
            string resultPinBlock = "";
            string signatureRequired = "";
            string txnId = "";
            string issuerData = "";
            string printData = "";
            string newToken = "";
            string originatedTransactionId = "";
            string dealerId = "";
            string dealerSubId = "";
            string invoiceNumber = "";
            string acquirerName = "";
            string rrefNo = "";
            string version = "";
            JsonObject parsedResponse = null;
            ReadAllResponse response = null;
            try
            {
                if (respObj.Category.Equals("success"))
                {
                    Console.WriteLine("SDK ::called category- success");
                    JsonParser parser = null;
                    // Card-read result. The device reports one of "msr", "icc" or "fallback". Each
                    // builds a different card request, and all of them share the send, parse and
                    // report steps below.
                    if (respObj.ReuestType.Equals(RequestType.READ_ALL))
                    {
                        Console.WriteLine("Read ALL Event..!");
                        response = (ReadAllResponse)respObj.ResponseObj;
                        // The serial from this read goes into dongleSerialNo for this request and
                        // for a later PIN request.
                        this.dongserialno = response.SerialNumber;
                        // Swiped card: the track data goes in cardData and its KSN in
                        // customField5. The PIN fields customField6 and customField7 stay empty,
                        // and the literal "fallback=false" is sent.
                        if (response.TransactionType.Equals("msr"))
                        {
                            // Track data and KSN are kept in fields so the GETPIN branch can
                            // resend them if the server asks for a PIN.
                            Console.WriteLine("SDK :: MSR Detected..!");
                            this.trackData = response.MsrTrackData;
                            this.trackKSN = response.MsrKsn;
                            this.postData = "";
                            this.postData = "method=requestFromMPOSSDK&data=" + getdata + "&mid=" + getmid + "&tid=" + gettid + "&dongleSerialNo=" + this.dongserialno + "&cardData=" + response.MsrTrackData + "&customField5=" + response.MsrKsn + "&customField6=&customField7=&cardType=021&cardDataType=RI&fallback=false";
                        }
                        else if (response.TransactionType.Equals("icc"))
                        {
                            Console.WriteLine("SDK :: EMV Detected..!");
                            // Builds cardData as comma-separated TAG|value pairs. Tags read under
                            // a two-character key are sent padded with "00" to four characters, so
                            // the value stored under "95" is written as ",0095|value".
                            StringBuilder cardData = new StringBuilder();
                            cardData.Append("9F26|" + response.GetTagValue["9F26"]);
                            cardData.Append(",9F36|" + response.GetTagValue["9F36"]);
                            cardData.Append(",9F27|" + response.GetTagValue["9F27"]);
                            cardData.Append(",9F37|" + response.GetTagValue["9F37"]);
                            cardData.Append(",9F10|" + response.GetTagValue["9F10"]);
                            cardData.Append(",0095|" + response.GetTagValue["95"]);
                            cardData.Append(",009A|" + response.GetTagValue["9A"]);
                            cardData.Append(",009C|" + response.GetTagValue["9C"]);
                            cardData.Append(",9F02|" + response.GetTagValue["9F02"]);
                            cardData.Append(",9F03|" + response.GetTagValue["9F03"]);
                            cardData.Append(",5F2A|" + response.GetTagValue["5F2A"]);
                            cardData.Append(",9F1A|" + response.GetTagValue["9F1A"]);
                            cardData.Append(",0082|" + response.GetTagValue["82"]);
                            cardData.Append(",9F34|" + response.GetTagValue["9F34"]);
                            cardData.Append(",9F33|" + response.GetTagValue["9F33"]);
                            cardData.Append(",9F35|" + response.GetTagValue["9F35"]);
                            cardData.Append(",9F1E|" + response.GetTagValue["9F1E"]);
                            cardData.Append(",9F09|" + response.GetTagValue["9F09"]);
                            cardData.Append(",004F|" + response.GetTagValue["4F"]);
                            cardData.Append(",0084|" + response.GetTagValue["84"]);
                            // 5F34, 50 and 5F20 are optional. A null value still writes the tag
                            // with an empty value, such as ",5F34|", so the server always receives
                            // the same set of tags.
                            if (response.GetTagValue["5F34"] != null)
                            {
                                Console.WriteLine("SDK:: TAG 5F34 is found");
                                cardData.Append(",5F34|" + response.GetTagValue["5F34"]);
                            }
                            else
                            {
                                cardData.Append(",5F34|");
                            }
                            if (response.GetTagValue["50"] != null)
                            {
                                cardData.Append(",0050|" + response.GetTagValue["50"]);
                            }
                            else
                            {
                                cardData.Append(",0050|");
                            }
                            if (response.GetTagValue["5F20"] != null)
                            {
                                cardData.Append(",5F20|" + response.GetTagValue["5F20"]);
                            }
                            else
                            {
                                cardData.Append(",5F20|");
                            }
                            Console.WriteLine("SDK:: EMV TAG:-2 " + cardData.ToString());
                            // 00C0 and 00C2 are appended together, but only if 00C0 is present.
                            // Otherwise both are written empty.
                            if (response.GetTagValue["00C0"] != null)
                            {
                                cardData.Append(",00C0|" + response.GetTagValue["00C0"] + ",00C2|" + response.GetTagValue["00C2"]);
                            }
                            else
                            {
                                cardData.Append(",00C0|,00C2|");
                            }
                            Console.WriteLine("SDK:: EMV TAG-:-3 " + cardData.ToString());
                            // Whether 00C1 and 00C7 carry values depends only on 00C7. When 00C7
                            // is null or "", the fixed text ",00C1|, 00C7|null" is appended.
                            if ((response.GetTagValue["00C7"] == null) || (response.GetTagValue["00C7"] == ""))
                            {
                                cardData.Append(",00C1|, 00C7|null");
                            }
                            else
                            {
                                cardData.Append(",00C1|" + response.GetTagValue["00C1"] + ",00C7|" + response.GetTagValue["00C7"]);
                            }
                            this.postData = "";
                            // The chip request sends cardType=051, puts the 00C0 value in
                            // customField5, and leaves fallback empty.
                            this.postData = "method=requestFromMPOSSDK&data=" + getdata + "&mid=" + getmid + "&tid=" + gettid + "&dongleSerialNo=" + this.dongserialno + "&cardData=" + cardData.ToString() + "&customField5=" + response.GetTagValue["00C0"] + "&customField6=&customField7=&cardType=051&cardDataType=RI&fallback=";
                        }
                        else if (response.TransactionType.Equals("fallback"))
                        {
                            // Fallback is sent like a swipe (cardType=021) but sets flagFALLBACK.
                            // Both this request and any later PIN request therefore carry
                            // "fallback=True".
                            Console.WriteLine("SDK :: Fallback Detected..!");
                            this.flagFALLBACK = true;
                            this.trackData = response.MsrTrackData;
                            this.trackKSN = response.MsrKsn;
                            this.postData = "";
                            this.postData = "method=requestFromMPOSSDK&data=" + getdata + "&mid=" + getmid + "&tid=" + gettid + "&dongleSerialNo=" + this.dongserialno + "&cardData=" + response.MsrTrackData + "&customField5=" + response.MsrKsn + "&customField6=&customField7=&cardType=021&cardDataType=RI&fallback=" + this.flagFALLBACK;
                        }
                        // One server round trip for all three read types. The masked body is
                        // logged with the reply.
                        this.rspData = "";
                        this.rspData = COMM.Send_Receive(this.postData, this.destURL);
                        Utility.create_Log(MaskLogData(this.postData), this.rspData, "");
                        if (this.rspData != "")
                        {
                            Console.WriteLine("SDK::Response Data Parsing..");
                            // An unparseable reply throws here and ends in the catch at the
                            // bottom, which reports "System Error".
                            using (parser = new JsonParser(new StringReader(this.rspData), true))
                            {
                                parsedResponse = parser.ParseObject();
                            }
                            statusCode = parsedResponse["StatusCode"].ToString();
                            statusMessage = parsedResponse["StatusMessage"].ToString();
                            // This is a plain substring test on the raw reply. It is true if
                            // "newToken" appears anywhere in the text, and backslashes are
                            // stripped from the token that is read.
                            if (this.rspData.Contains("newToken"))
                            {
                                newToken = parsedResponse["newToken"].ToString().Replace("\\", "");
                            }
                            // Each entry of "result" overwrites message and responseCode, so with
                            // several entries the last one decides the outcome. The detail fields
                            // are read only for "0000". The four extra fields are read only when
                            // version is exactly "V2".
                            foreach (JsonObject result in (JsonArray)parsedResponse["result"])
                            {
                                message = result["message"].ToString();
                                responseCode = result["responseCode"].ToString();
                                if (responseCode == "0000")
                                {
                                    authCode = result["authCode"].ToString();
                                    pan = result["pan"].ToString();
                                    resultPinBlock = result["pinBlock"].ToString();
                                    signatureRequired = result["signatureRequired"].ToString();
                                    txnId = result["txnId"].ToString();
                                    issuerData = result["issuerData"].ToString();
                                    printData = result["printData"].ToString();
                                    version = result["version"].ToString();
                                    Console.WriteLine("SDK::version:-" + version);
                                    if (version == "V2")
                                    {
                                        originatedTransactionId = result["originatedTransactionId"].ToString();
                                        dealerId = result["dealerId"].ToString();
                                        dealerSubId = result["dealerSubId"].ToString();
                                        invoiceNumber = result["invoiceNumber"].ToString();
                                        Console.WriteLine("SDK::originatedTransactionId:-" + originatedTransactionId);
                                        Console.WriteLine("SDK::dealerId:-" + dealerId);
                                        Console.WriteLine("SDK::dealerSubId:-" + dealerSubId);
                                        Console.WriteLine("SDK::invoiceNumber:-" + invoiceNumber);
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("SDK::Message.." + message);
                                }
                            }
                            // For a swipe or fallback, responseCode 0001 or 0002 starts PIN entry.
                            // The device gets the last four characters of MsrPan, so a
                            // 16-character masked PAN ending in "1234" gives "1234". PinFormat is
                            // "0". A MsrPan shorter than four characters throws, and that ends as
                            // a System Error.
                            if (response.TransactionType.Equals("msr") || response.TransactionType.Equals("fallback"))
                            {
                                if ((responseCode == "0001") || (responseCode == "0002"))
                                {
                                    this.flagPIN = true;
                                    Console.WriteLine("SDK::Masked PAN.." + response.MsrPan);
                                    string last4Pan = response.MsrPan.Substring(response.MsrPan.Length - 4, 4);
                                    Console.WriteLine("SDK::Last 4PAN.." + last4Pan);
                                    PINRequest request = new PINRequest();
                                    request.Last4Digit = last4Pan;
                                    request.PinFormat = "0";
                                    this.kanhaObj.SendRequest(RequestType.GETPIN, request);
                                }
                            }
                            // For a chip card, the issuer data goes back to the device whatever
                            // responseCode the server gave, as long as the reply was not empty.
                            if (response.TransactionType.Equals("icc"))
                            {
                                string authorizationResponseCode = "";
                                string issuerAuthenticationData = "";
                                string issuerScript71 = "";
                                string issuerScript72 = "";
                                Console.WriteLine("SDK:: issuer script" + issuerData);
                                if (issuerData != "")
                                {
                                    // Splits on the text "NN". The first part is the
                                    // authentication data, the second the response code, and any
                                    // third and fourth parts are scripts. For example,
                                    // "X1NNX2NN71Y" gives ["X1", "X2", "71Y"]. A one-part or
                                    // five-or-more-part result leaves all four values "".
                                    string[] issuerDataParts = issuerData.Split(new string[] { "NN" }, StringSplitOptions.None);
                                    switch (issuerDataParts.Length)
                                    {
                                        case 2:
                                            authorizationResponseCode = issuerDataParts[1];
                                            issuerAuthenticationData = issuerDataParts[0];
                                            break;

                                        // With exactly three parts, the third goes to
                                        // issuerScript71 or issuerScript72 depending on its first
                                        // two characters, and to neither otherwise. A third part
                                        // shorter than two characters throws.
                                        case 3:
                                            authorizationResponseCode = issuerDataParts[1];
                                            issuerAuthenticationData = issuerDataParts[0];
                                            if (issuerDataParts[2].Substring(0, 2).Equals("71"))
                                            {
                                                issuerScript71 = issuerDataParts[2];
                                            }
                                            else if (issuerDataParts[2].Substring(0, 2).Equals("72"))
                                            {
                                                issuerScript72 = issuerDataParts[2];
                                            }
                                            break;

                                        case 4:
                                            authorizationResponseCode = issuerDataParts[1];
                                            issuerAuthenticationData = issuerDataParts[0];
                                            issuerScript71 = issuerDataParts[2];
                                            issuerScript72 = issuerDataParts[3];
                                            break;
                                    }
                                }
                                else
                                {
                                    // When the server sent no issuer data, all four fields are
                                    // sent as the four-letter text "null" rather than as empty
                                    // strings.
                                    authorizationResponseCode = "null";
                                    issuerAuthenticationData = "null";
                                    issuerScript71 = "null";
                                    issuerScript72 = "null";
                                }
                                Console.WriteLine("SDK:: issuer script writing");
                                EMVIssuerScript script = new EMVIssuerScript();
                                script.AuthorizationCode = authCode;
                                script.IssuerAuthenticationData = issuerAuthenticationData;
                                script.AuthorizationResponseCode = authorizationResponseCode;
                                script.IssuerScript71 = issuerScript71;
                                script.IssuerScript72 = issuerScript72;
                                // The request is sent and this method continues at once. The
                                // approval check below does not wait for the device's reply to
                                // this request.
                                this.kanhaObj.SendRequest(RequestType.LOAD_FINANCIAL_OUTCOME, script);
                            }
                        }
                        else
                        {
                            // An empty server reply becomes a timeout result with code 9999. For a
                            // chip card, the device is also told to stop the chip session, with
                            // the value "00".
                            JsonArray results = new JsonArray();
                            JsonObject jsonResponse = new JsonObject();
                            jsonResponse.Add("StatusCode", "0");
                            jsonResponse.Add("StatusMessage", "success message 0");
                            jsonResponse.Add("result", results);
                            JsonObject jsonResult = new JsonObject();
                            results.Add(jsonResult);
                            jsonResult.Add("message", Constants.ERROR_MSG_TIME_OUT);
                            jsonResult.Add("responseCode", "9999");
                            IJsonWriter writer = new JsonWriter();
                            jsonResponse.Write(writer);
                            writer = new IndentedJsonWriter();
                            jsonResponse.Write(writer);
                            this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                            Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                            if (response.TransactionType.Equals("icc"))
                            {
                                StopEMVTransaction stopTransaction = new StopEMVTransaction();
                                stopTransaction.StopTransaction = "00";
                                this.kanhaObj.SendRequest(RequestType.STOP_TERMINATE_CHIP_SESSION, stopTransaction);
                            }
                        }
                        // Waiting for the PIN: nothing is reported and the device stays connected.
                        // The GETPIN branch sends the final result and disconnects.
                        if (this.flagPIN)
                        {
                            return;
                        }
                        // The approval test is either message "SUCCESS" or code "0000". Either one
                        // starts the charge slip, using the values read from the first reply.
                        if ((message == "SUCCESS") || (responseCode == "0000"))
                        {
                            this.rspData = "";
                            // CreateChargeSlip overwrites postData and rspData. If it returns ""
                            // after an exception, the parse below throws and the result becomes a
                            // System Error.
                            this.rspData = this.CreateChargeSlip(pan, responseCode, authCode, resultPinBlock, signatureRequired, txnId, this.destURL);
                            Console.WriteLine("SDK::Response Data Parsing..");
                            using (parser = new JsonParser(new StringReader(this.rspData), true))
                            {
                                parsedResponse = parser.ParseObject();
                            }
                            statusCode = parsedResponse["StatusCode"].ToString();
                            statusMessage = parsedResponse["StatusMessage"].ToString();
                            // The charge-slip reply names its fields "AuthCode" and "transid",
                            // which replace the authCode and txnId from the first reply. For a
                            // chip card, printData is also taken from the slip. A swipe keeps the
                            // first reply's printData.
                            foreach (JsonObject result in (JsonArray)parsedResponse["result"])
                            {
                                message = result["message"].ToString();
                                responseCode = result["responseCode"].ToString();
                                if (responseCode == "0000")
                                {
                                    rrefNo = result["rrefNo"].ToString();
                                    authCode = result["AuthCode"].ToString();
                                    acquirerName = result["acquirerName"].ToString();
                                    txnId = result["transid"].ToString();
                                    if (response.TransactionType.Equals("icc"))
                                    {
                                        printData = result["printData"].ToString();
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("SDK::Message.." + message);
                                }
                            }
                            // The final JSON takes its status from the charge-slip reply. The
                            // approval fields are added only when that reply's code is "0000". The
                            // V2 fields and newToken come from the first reply.
                            JsonArray results = new JsonArray();
                            JsonObject jsonResponse = new JsonObject();
                            jsonResponse.Add("StatusCode", statusCode);
                            jsonResponse.Add("StatusMessage", statusMessage);
                            jsonResponse.Add("result", results);
                            JsonObject jsonResult = new JsonObject();
                            results.Add(jsonResult);
                            jsonResult.Add("message", message);
                            jsonResult.Add("responseCode", responseCode);
                            if (responseCode == "0000")
                            {
                                jsonResult.Add("rrefNo", rrefNo);
                                jsonResult.Add("printData", printData);
                                jsonResult.Add("AuthCode", authCode);
                                jsonResult.Add("acquirerName", acquirerName);
                                jsonResult.Add("transid", txnId);
                                if (version == "V2")
                                {
                                    jsonResult.Add("originatedTransactionId", originatedTransactionId);
                                    jsonResult.Add("dealerId", dealerId);
                                    jsonResult.Add("dealerSubId", dealerSubId);
                                    jsonResult.Add("invoiceNumber", invoiceNumber);
                                }
                            }
                            jsonResponse.Add("newToken", newToken);
                            IJsonWriter writer = new JsonWriter();
                            jsonResponse.Write(writer);
                            writer = new IndentedJsonWriter();
                            jsonResponse.Write(writer);
                            // Unlike the error results, this output also removes every backslash,
                            // including any escape characters in the values.
                            this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "").Replace("\\", "");
                            Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                        }
                        // Every READ_ALL outcome that is not waiting for a PIN is delivered here:
                        // an approval, a decline or a timeout. The device is then disconnected and
                        // the handle cleared.
                        cal_response.onResponse(this.rspData);
                        if (this.kanhaObj.IsConnected())
                        {
                            this.kanhaObj.Disconnect();
                            this.kanhaObj = null;
                        }
                    }
                    else if (respObj.ReuestType.Equals(RequestType.ACTIVE_FIRMWARE_INFO_RESPONSE))
                    {
                        Console.WriteLine("SDK:: DEVICEINFO Command");
                        DeviceInfoResponse deviceInfo = (DeviceInfoResponse)respObj.ResponseObj;
                        this.dongserialno = deviceInfo.SerialNumber;
                        if (this.flagGetDongleID)
                        {
                            cal_response.onResponse(this.dongserialno);
                        }
                    }
                    else if (respObj.ReuestType.Equals(RequestType.GET_DONGLE_ID))
                    {
                        Console.WriteLine("SDK:: CLEAR_AIDLIST Command");
                        this.kanhaObj.SendRequest(RequestType.CLEAR_CONTACT_PUBLIC_KEY_LIST, null);
                    }
                    else if (respObj.ReuestType.Equals(RequestType.CLEAR_CONTACT_PUBLIC_KEY_LIST))
                    {
                        Console.WriteLine("SDK:: CLEAR_CAPUBLICKEYS Command");
                        this.kanhaObj.SendRequest(RequestType.CLEAR_EMV_APPLICATION_LIST, this.initializeAIDList());
                    }
                    else if (respObj.ReuestType.Equals(RequestType.CLEAR_EMV_APPLICATION_LIST))
                    {
                        Console.WriteLine("SDK:: LOAD_AIDLIST Command");
                        this.kanhaObj.SendRequest(RequestType.SET_CONTACT_PUBLIC_KEY_LIST, this.initializePublicKeysList());
                    }
                    else if (respObj.ReuestType.Equals(RequestType.SET_CONTACT_PUBLIC_KEY_LIST))
                    {
                        Console.WriteLine("SDK:: LOAD_CAPUBLICKEYS Command");
                        this.flagGetDongleID = true;
                        this.kanhaObj.SendRequest(RequestType.ACTIVE_FIRMWARE_INFO_RESPONSE, null);
                    }
                    else if (respObj.ReuestType.Equals(RequestType.GETPIN))
                    {
                        Console.WriteLine("SDK:: GETPIN Command");
                        PinResponse pinResponse = (PinResponse)respObj.ResponseObj;
                        string pinBlock = pinResponse.PinBlock;
                        string pinKSN = pinResponse.PinKSN;
                        Console.WriteLine("SDK:: encPIN received");
                        Console.WriteLine("SDK:: pinKSN :- " + pinKSN);
                        this.postData = "";
                        this.postData = "method=requestFromMPOSSDK&data=" + getdata + "&mid=" + getmid + "&tid=" + gettid + "&dongleSerialNo=" + this.dongserialno + "&cardData=" + this.trackData + "&customField5=" + this.trackKSN + "&customField6=" + pinKSN + "&customField7=" + pinBlock + "&cardType=021&cardDataType=RI&fallback=" + this.flagFALLBACK;
                        // The saved track data is cleared as soon as the body holds it, so a later
                        // PIN event cannot resend the same card data.
                        this.trackData = this.trackKSN = "";
                        this.rspData = "";
                        this.rspData = COMM.Send_Receive(this.postData, this.destURL);
                        Utility.create_Log(MaskLogData(this.postData), this.rspData, "");
                        // Parses the reply with the same rules as the READ_ALL branch: the last
                        // "result" entry wins, detail fields are read only on "0000", and the V2
                        // fields only for version "V2".
                        if (this.rspData != "")
                        {
                            Console.WriteLine("SDK::MSR-Response Data Parsing..");
                            using (parser = new JsonParser(new StringReader(this.rspData), true))
                            {
                                parsedResponse = parser.ParseObject();
                            }
                            statusCode = parsedResponse["StatusCode"].ToString();
                            statusMessage = parsedResponse["StatusMessage"].ToString();
                            if (this.rspData.Contains("newToken"))
                            {
                                newToken = parsedResponse["newToken"].ToString().Replace("\\", "");
                            }
                            foreach (JsonObject result in (JsonArray)parsedResponse["result"])
                            {
                                message = result["message"].ToString();
                                responseCode = result["responseCode"].ToString();
                                if (responseCode == "0000")
                                {
                                    authCode = result["authCode"].ToString();
                                    pan = result["pan"].ToString();
                                    resultPinBlock = result["pinBlock"].ToString();
                                    signatureRequired = result["signatureRequired"].ToString();
                                    txnId = result["txnId"].ToString();
                                    issuerData = result["issuerData"].ToString();
                                    printData = result["printData"].ToString();
                                    version = result["version"].ToString();
                                    Console.WriteLine("SDK::version:-" + version);
                                    if (version == "V2")
                                    {
                                        originatedTransactionId = result["originatedTransactionId"].ToString();
                                        dealerId = result["dealerId"].ToString();
                                        dealerSubId = result["dealerSubId"].ToString();
                                        invoiceNumber = result["invoiceNumber"].ToString();
                                        Console.WriteLine("SDK::originatedTransactionId:-" + originatedTransactionId);
                                        Console.WriteLine("SDK::dealerId:-" + dealerId);
                                        Console.WriteLine("SDK::dealerSubId:-" + dealerSubId);
                                        Console.WriteLine("SDK::invoiceNumber:-" + invoiceNumber);
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("SDK::Message.." + message);
                                }
                            }
                        }
                        else
                        {
                            // An empty reply gives the timeout result with code 9999. No charge
                            // slip is requested in that case.
                            JsonArray results = new JsonArray();
                            JsonObject jsonResponse = new JsonObject();
                            jsonResponse.Add("StatusCode", "0");
                            jsonResponse.Add("StatusMessage", "success message 0");
                            jsonResponse.Add("result", results);
                            JsonObject jsonResult = new JsonObject();
                            results.Add(jsonResult);
                            jsonResult.Add("message", Constants.ERROR_MSG_TIME_OUT);
                            jsonResult.Add("responseCode", "9999");
                            IJsonWriter writer = new JsonWriter();
                            jsonResponse.Write(writer);
                            writer = new IndentedJsonWriter();
                            jsonResponse.Write(writer);
                            this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "").Replace("\\", "");
                            Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                        }
                        // Same approval test and charge-slip step as for a read. Here, though,
                        // every approval field is added to the output whatever code the slip reply
                        // has, and printData always comes from the first reply.
                        if ((message == "SUCCESS") || (responseCode == "0000"))
                        {
                            this.rspData = "";
                            this.rspData = this.CreateChargeSlip(pan, responseCode, authCode, resultPinBlock, signatureRequired, txnId, this.destURL);
                            Console.WriteLine("SDK::Response Data Parsing..");
                            using (parser = new JsonParser(new StringReader(this.rspData), true))
                            {
                                parsedResponse = parser.ParseObject();
                            }
                            statusCode = parsedResponse["StatusCode"].ToString();
                            statusMessage = parsedResponse["StatusMessage"].ToString();
                            foreach (JsonObject result in (JsonArray)parsedResponse["result"])
                            {
                                message = result["message"].ToString();
                                responseCode = result["responseCode"].ToString();
                                if (responseCode == "0000")
                                {
                                    rrefNo = result["rrefNo"].ToString();
                                    authCode = result["AuthCode"].ToString();
                                    acquirerName = result["acquirerName"].ToString();
                                    txnId = result["transid"].ToString();
                                }
                                else
                                {
                                    Console.WriteLine("SDK::Message.." + message);
                                }
                            }
                            JsonArray results = new JsonArray();
                            JsonObject jsonResponse = new JsonObject();
                            jsonResponse.Add("StatusCode", statusCode);
                            jsonResponse.Add("StatusMessage", statusMessage);
                            jsonResponse.Add("result", results);
                            JsonObject jsonResult = new JsonObject();
                            results.Add(jsonResult);
                            jsonResult.Add("message", message);
                            jsonResult.Add("responseCode", responseCode);
                            jsonResult.Add("rrefNo", rrefNo);
                            jsonResult.Add("printData", printData);
                            jsonResult.Add("AuthCode", authCode);
                            jsonResult.Add("acquirerName", acquirerName);
                            jsonResult.Add("transid", txnId);
                            if (version == "V2")
                            {
                                jsonResult.Add("originatedTransactionId", originatedTransactionId);
                                jsonResult.Add("dealerId", dealerId);
                                jsonResult.Add("dealerSubId", dealerSubId);
                                jsonResult.Add("invoiceNumber", invoiceNumber);
                            }
                            jsonResponse.Add("newToken", newToken);
                            IJsonWriter writer = new JsonWriter();
                            jsonResponse.Write(writer);
                            writer = new IndentedJsonWriter();
                            jsonResponse.Write(writer);
                            this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "").Replace("\\", "");
                            Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                        }
                        // Delivers the PIN transaction's result, then disconnects the device and
                        // clears the handle.
                        cal_response.onResponse(this.rspData);
                        if (this.kanhaObj.IsConnected())
                        {
                            this.kanhaObj.Disconnect();
                            this.kanhaObj = null;
                        }
                    }
                }
                else if (respObj.Category.Equals("failure"))
                {
                    Console.WriteLine("SDK::called category- failure");
                    FailureResponse failure = (FailureResponse)respObj.ResponseObj;
                    if (failure.GetResponse == "08")
                    {
                        this.errorMsg = "Transaction has been cancelled by the Customer. Please initiate it again";
                        this.errorCode = "5112";
                    }
                    else if (failure.GetResponse == "09")
                    {
                        this.errorMsg = "Problem with the card used. Please ask Customer to use a different card & initiate the transaction again.";
                        this.errorCode = "5113";
                    }
                    else if ((failure.GetResponse == "04") || (failure.GetResponse == "11"))
                    {
                        this.errorMsg = "PIN Entry cancelled by Customer. Either ask Customer to use a different card or initiate the transaction again.";
                        this.errorCode = "5112";
                    }
                    else if (failure.GetResponse == "07")
                    {
                        this.errorMsg = "Transaction Time Out";
                        this.errorCode = "5114";
                    }
                    Console.WriteLine("SDK::" + this.errorMsg);
                    JsonArray results = new JsonArray();
                    JsonObject jsonResponse = new JsonObject();
                    jsonResponse.Add("StatusCode", "0");
                    jsonResponse.Add("StatusMessage", "success message 0");
                    jsonResponse.Add("result", results);
                    JsonObject jsonResult = new JsonObject();
                    results.Add(jsonResult);
                    jsonResult.Add("message", this.errorMsg);
                    jsonResult.Add("responseCode", this.errorCode);
                    IJsonWriter writer = new JsonWriter();
                    jsonResponse.Write(writer);
                    writer = new IndentedJsonWriter();
                    jsonResponse.Write(writer);
                    this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                    Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                    cal_response.onResponse(this.rspData);
                    // A failure also ends the session, so a new doTransaction call is needed
                    // before the next read.
                    if (this.kanhaObj.IsConnected())
                    {
                        this.kanhaObj.Disconnect();
                        this.kanhaObj = null;
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("SDK ::System Error " + exception.Message);
                Utility.create_Log(MaskLogData(this.postData), this.rspData, exception.Message);
                JsonArray results = new JsonArray();
                JsonObject jsonResponse = new JsonObject();
                jsonResponse.Add("StatusCode", "0");
                jsonResponse.Add("StatusMessage", "success message 0");
                jsonResponse.Add("result", results);
                JsonObject jsonResult = new JsonObject();
                results.Add(jsonResult);
                jsonResult.Add("message", "System Error");
                jsonResult.Add("responseCode", "9999");
                IJsonWriter writer = new JsonWriter();
                jsonResponse.Write(writer);
                writer = new IndentedJsonWriter();
                jsonResponse.Write(writer);
                this.rspData = writer.ToString().Replace("\r\n\t", "").Replace("\r\n", "").Replace("\t", "");
                Console.WriteLine("SDK:: JSON String -- " + this.rspData);
                cal_response.onResponse(this.rspData);
            }
        }

        /// <summary>
        /// Builds the application list sent with CLEAR_EMV_APPLICATION_LIST in the getDongleId
        /// chain. There are 14 entries, each made from six strings passed as given, and the order
        /// of the list is the order of these lines.
        /// </summary>
        private LoadAIDList initializeAIDList()
        {
            List<AIDParameters> list = new List<AIDParameters>();
            list.Add(new AIDParameters("A000000004", "1010", "0002", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000042", "1010", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000004", "9999", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000004", "3060", "0002", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000004", "6000", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000003", "1010", "008C", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000003", "2010", "008C", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000003", "3010", "008C", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000003", "2020", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000003", "8010", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000225", "2306", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000025", "01", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000524", "1010", "3033", "3031", "00", "01"));
            list.Add(new AIDParameters("A000000065", "1010", "3033", "3031", "00", "01"));
            LoadAIDList list2 = new LoadAIDList();
            list2.AIDList = list;
            return list2;
        }

        /// <summary>
        /// Builds the key list sent with SET_CONTACT_PUBLIC_KEY_LIST: 24 entries of four strings.
        /// Each first string is a ten-character value, the second a two-character value, the third
        /// a long hex string, and the fourth is always "03".
        /// </summary>
        private LoadCAPublicKeys initializePublicKeysList()
        {
            List<CAPublicKeyParameters> list = new List<CAPublicKeyParameters>();
            list.Add(new CAPublicKeyParameters("A000000003", "07", "A89F25A56FA6DA258C8CA8B40427D927B4A1EB4D7EA326BBB12F97DED70AE5E4480FC9C5E8A972177110A1CC318D06D2F8F5C4844AC5FA79A4DC470BB11ED635699C17081B90F1B984F12E92C1C529276D8AF8EC7F28492097D8CD5BECEA16FE4088F6CFAB4A1B42328A1B996F9278B0B7E3311CA5EF856C2F888474B83612A82E4E00D0CD4069A6783140433D50725F", "03"));
            list.Add(new CAPublicKeyParameters("A000000003", "08", "D9FD6ED75D51D0E30664BD157023EAA1FFA871E4DA65672B863D255E81E137A51DE4F72BCC9E44ACE12127F87E263D3AF9DD9CF35CA4A7B01E907000BA85D24954C2FCA3074825DDD4C0C8F186CB020F683E02F2DEAD3969133F06F7845166ACEB57CA0FC2603445469811D293BFEFBAFAB57631B3DD91E796BF850A25012F1AE38F05AA5C4D6D03B1DC2E568612785938BBC9B3CD3A910C1DA55A5A9218ACE0F7A21287752682F15832A678D6E1ED0B", "03"));
            list.Add(new CAPublicKeyParameters("A000000003", "09", "9D912248DE0A4E39C1A7DDE3F6D2588992C1A4095AFBD1824D1BA74847F2BC4926D2EFD904B4B54954CD189A54C5D1179654F8F9B0D2AB5F0357EB642FEDA95D3912C6576945FAB897E7062CAA44A4AA06B8FE6E3DBA18AF6AE3738E30429EE9BE03427C9D64F695FA8CAB4BFE376853EA34AD1D76BFCAD15908C077FFE6DC5521ECEF5D278A96E26F57359FFAEDA19434B937F1AD999DC5C41EB11935B44C18100E857F431A4A5A6BB65114F174C2D7B59FDF237D6BB1DD0916E644D709DED56481477C75D95CDD68254615F7740EC07F330AC5D67BCD75BF23D28A140826C026DBDE971A37CD3EF9B8DF644AC385010501EFC6509D7A41", "03"));
            list.Add(new CAPublicKeyParameters("A000000003", "92", "996AF56F569187D09293C14810450ED8EE3357397B18A2458EFAA92DA3B6DF6514EC060195318FD43BE9B8F0CC669E3F844057CBDDF8BDA191BB64473BC8DC9A730DB8F6B4EDE3924186FFD9B8C7735789C23A36BA0B8AF65372EB57EA5D89E7D14E9C7B6B557460F10885DA16AC923F15AF3758F0F03EBD3C5C2C949CBA306DB44E6A2C076C5F67E281D7EF56785DC4D75945E491F01918800A9E2DC66F60080566CE0DAF8D17EAD46AD8E30A247C9F", "03"));
            list.Add(new CAPublicKeyParameters("A000000003", "94", "ACD2B12302EE644F3F835ABD1FC7A6F62CCE48FFEC622AA8EF062BEF6FB8BA8BC68BBF6AB5870EED579BC3973E121303D34841A796D6DCBC41DBF9E52C4609795C0CCF7EE86FA1D5CB041071ED2C51D2202F63F1156C58A92D38BC60BDF424E1776E2BC9648078A03B36FB554375FC53D57C73F5160EA59F3AFC5398EC7B67758D65C9BFF7828B6B82D4BE124A416AB7301914311EA462C19F771F31B3B57336000DFF732D3B83DE07052D730354D297BEC72871DCCF0E193F171ABA27EE464C6A97690943D59BDABB2A27EB71CEEBDAFA1176046478FD62FEC452D5CA393296530AA3F41927ADFE434A2DF2AE3054F8840657A26E0FC617", "03"));
            list.Add(new CAPublicKeyParameters("A000000003", "95", "BE9E1FA5E9A803852999C4AB432DB28600DCD9DAB76DFAAA47355A0FE37B1508AC6BF38860D3C6C2E5B12A3CAAF2A7005A7241EBAA7771112C74CF9A0634652FBCA0E5980C54A64761EA101A114E0F0B5572ADD57D010B7C9C887E104CA4EE1272DA66D997B9A90B5A6D624AB6C57E73C8F919000EB5F684898EF8C3DBEFB330C62660BED88EA78E909AFF05F6DA627B", "03"));
            list.Add(new CAPublicKeyParameters("A000000003", "99", "AB79FCC9520896967E776E64444E5DCDD6E13611874F3985722520425295EEA4BD0C2781DE7F31CD3D041F565F747306EED62954B17EDABA3A6C5B85A1DE1BEB9A34141AF38FCF8279C9DEA0D5A6710D08DB4124F041945587E20359BAB47B7575AD94262D4B25F264AF33DEDCF28E09615E937DE32EDC03C54445FE7E382777", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "04", "A6DA428387A502D7DDFB7A74D3F412BE762627197B25435B7A81716A700157DDD06F7CC99D6CA28C2470527E2C03616B9C59217357C2674F583B3BA5C7DCF2838692D023E3562420B4615C439CA97C44DC9A249CFCE7B3BFB22F68228C3AF13329AA4A613CF8DD853502373D62E49AB256D2BC17120E54AEDCED6D96A4287ACC5C04677D4A5A320DB8BEE2F775E5FEC5", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "05", "B8048ABC30C90D976336543E3FD7091C8FE4800DF820ED55E7E94813ED00555B573FECA3D84AF6131A651D66CFF4284FB13B635EDD0EE40176D8BF04B7FD1C7BACF9AC7327DFAA8AA72D10DB3B8E70B2DDD811CB4196525EA386ACC33C0D9D4575916469C4E4F53E8E1C912CC618CB22DDE7C3568E90022E6BBA770202E4522A2DD623D180E215BD1D1507FE3DC90CA310D27B3EFCCD8F83DE3052CAD1E48938C68D095AAC91B5F37E28BB49EC7ED597", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "06", "CB26FC830B43785B2BCE37C81ED334622F9622F4C89AAE641046B2353433883F307FB7C974162DA72F7A4EC75D9D657336865B8D3023D3D645667625C9A07A6B7A137CF0C64198AE38FC238006FB2603F41F4F3BB9DA1347270F2F5D8C606E420958C5F7D50A71DE30142F70DE468889B5E3A08695B938A50FC980393A9CBCE44AD2D64F630BB33AD3F5F5FD495D31F37818C1D94071342E07F1BEC2194F6035BA5DED3936500EB82DFDA6E8AFB655B1EF3D0D7EBF86B66DD9F29F6B1D324FE8B26CE38AB2013DD13F611E7A594D675C4432350EA244CC34F3873CBA06592987A1D7E852ADC22EF5A2EE28132031E48F74037E3B34AB747F", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "EF", "A191CB87473F29349B5D60A88B3EAEE0973AA6F1A082F358D849FDDFF9C091F899EDA9792CAF09EF28F5D22404B88A2293EEBBC1949C43BEA4D60CFD879A1539544E09E0F09F60F065B2BF2A13ECC705F3D468B9D33AE77AD9D3F19CA40F23DCF5EB7C04DC8F69EBA565B1EBCB4686CD274785530FF6F6E9EE43AA43FDB02CE00DAEC15C7B8FD6A9B394BABA419D3F6DC85E16569BE8E76989688EFEA2DF22FF7D35C043338DEAA982A02B866DE5328519EBBCD6F03CDD686673847F84DB651AB86C28CF1462562C577B853564A290C8556D818531268D25CC98A4CC6A0BDFFFDA2DCCA3A94C998559E307FDDF915006D9A987B07DDAEB3B", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "F1", "A0DCF4BDE19C3546B4B6F0414D174DDE294AABBB828C5A834D73AAE27C99B0B053A90278007239B6459FF0BBCD7B4B9C6C50AC02CE91368DA1BD21AAEADBC65347337D89B68F5C99A09D05BE02DD1F8C5BA20E2F13FB2A27C41D3F85CAD5CF6668E75851EC66EDBF98851FD4E42C44C1D59F5984703B27D5B9F21B8FA0D93279FBBF69E090642909C9EA27F898959541AA6757F5F624104F6E1D3A9532F2A6E51515AEAD1B43B3D7835088A2FAFA7BE7", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "F3", "98F0C770F23864C2E766DF02D1E833DFF4FFE92D696E1642F0A88C5694C6479D16DB1537BFE29E4FDC6E6E8AFD1B0EB7EA0124723C333179BF19E93F10658B2F776E829E87DAEDA9C94A8B3382199A350C077977C97AFF08FD11310AC950A72C3CA5002EF513FCCC286E646E3C5387535D509514B3B326E1234F9CB48C36DDD44B416D23654034A66F403BA511C5EFA3", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "F8", "A1F5E1C9BD8650BD43AB6EE56B891EF7459C0A24FA84F9127D1A6C79D4930F6DB1852E2510F18B61CD354DB83A356BD190B88AB8DF04284D02A4204A7B6CB7C5551977A9B36379CA3DE1A08E69F301C95CC1C20506959275F41723DD5D2925290579E5A95B0DF6323FC8E9273D6F849198C4996209166D9BFC973C361CC826E1", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "FF", "B855CC64313AF99C453D181642EE7DD21A67D0FF50C61FE213BCDC18AFBCD07722EFDD2594EFDC227DA3DA23ADCC90E3FA907453ACC954C47323BEDCF8D4862C457D25F47B16D7C3502BE081913E5B0482D838484065DA5F6659E00A9E5D570ADA1EC6AF8C57960075119581FC81468D", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "FA", "A90FCD55AA2D5D9963E35ED0F440177699832F49C6BAB15CDAE5794BE93F934D4462D5D12762E48C38BA83D8445DEAA74195A301A102B2F114EADA0D180EE5E7A5C73E0C4E11F67A43DDAB5D55683B1474CC0627F44B8D3088A492FFAADAD4F42422D0E7013536C3C49AD3D0FAE96459B0F6B1B6056538A3D6D44640F94467B108867DEC40FAAECD740C00E2B7A8852D", "03"));
            list.Add(new CAPublicKeyParameters("A000000004", "FE", "A653EAC1C0F786C8724F737F172997D63D1C3251C44402049B865BAE877D0F398CBFBE8A6035E24AFA086BEFDE9351E54B95708EE672F0968BCD50DCE40F783322B2ABA04EF137EF18ABF03C7DBC5813AEAEF3AA7797BA15DF7D5BA1CBAF7FD520B5A482D8D3FEE105077871113E23A49AF3926554A70FE10ED728CF793B62A1", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "01", "ED2CBDC0E377CFE24640B819AAA606EF9B177F50A4C55917A53266CFB90DCA7C39D0C429207BFC29786945F912D59AA67508C62FA5B19E187D9FAEFB718084E14E7ADDBCC69211D4418CDE26FD10FCE8BFFFC46877768FED780615E74AA162EC823CF548FFEE5B263A9FE56FF42DE215A7112F9A1878DF81178AD1D69F0D47F5", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "02", "B628CAB46EC37E24B0EFE78FD651BADC2545958B4D088FE8DA8CF7F04CF1916EF894386376608814C2F6F1662D964D0F7CA34C29E2FFEBF4AB4AB8E35BACCCF6D653EBB06AA1FCA3A877A6644B54894B9E1FAFBA7206F40BB4AF2EE7F9964F8259CE8A82DB00460B5820FA4CDF0D213E3710F5CA40838D57FC956B134760A0B1", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "03", "E703A908FFAE3730F82E550869A294C1FF1DA25F2B53D2C8BB18F770DAD505135D03D5EC8EE3926550051C3D4857F6FEDB882C2889E0B25F389F78741F2931A92D45D3A47E62810D3253653AB0AB3570C35DFD08D3167B6DB42ED28F765186F4287CDAF9D9BAD20BCE2C4ECFECDD218E50F1FCC718878882F3934A6FEB502CFCAD615A2B2E279A0868DDA9489DFA9CD9", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "04", "AC0019624FC0A72270C6885CC0B3C9140C351FCFE6F8145881A27750393453D3265F69E7658132D8D253EDF8991E2BA32B782D39ADE1FF1FC8F211F5DF51A0007C761AD9882587BD6A36AECD3ABBF944307AC97A2D905FAB489C3E1CCD76DE9EB93ECFAB2BB84F34E770119E356DC6372D8685DA8EB92FCAC7B53C0167100E4CDFB9830D1C45E787E44C9F6A42EC131A6A4CD66BBE4F93CA91FDF157C7B22FC7221A6348F0EDA6151302A80EF77D6CA5", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "05", "C04E80180369898AAEF6EE7741EDED25239D765301614B5B41A008CA3009358D626D828BC5F1B1E04A2DC1367101266905D262003BE747FD231C9B0011F2F2B21BA8E4C0F4CA5E93ED9DBB2E92ABC450576A4EB59AD00DCA59C8BF3230E4B19D43452871C6215D837663310DF43CAEA1B9B08C1F500AF1B550F62E18D70EEE9E9475321BCD1799AB193E0BC849DACE892A0E6A1F42FE0786DB30345AE1A0E7E4C4B71640E03BFD2832C491A7D83F3B4EF4D388CDDBB748C2FD1D9D4A9BF52FC856CBA088D4B274846002C23CDA722C5CFF3B1F8218A1843B0426474BDC92F2F5E31FBF321CC17480AD069DF55381F2E601D5CBA7B871253F", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "06", "9D8A75B36BCBDF250B87615A46F6EA35DE35226EEAB7B473D7DC0A28B5DF075C83B2775F23337E6CEE36CCFE3A6568C9C822D6DE81299565A829348E03D479B631BB18A2429A8590C597F446A3CEA3BE2E822106F43DFBB981EC0F1121919CB35F85DBA3355C5E7FF35F2B221FD65EDBEA41F23A7A109FBBC4A774A756D89B593B199E1E9DA9A99217D4BF31F67CDA8C4E1B81FA2A377C83B5D1CD6AF1F1880448CFF48D3A4ADBBC7FBD730061508A6EA8FDFC5BD66A2E94E33B83F81E0E56CF1C9473E4426EE435F9E80136760D8F4AD946805B03A67C55361582F5AD8F40404392FA4CB4F5C2BAF6E26857A1D60941E3D055ACD9AC0BEF", "03"));
            list.Add(new CAPublicKeyParameters("A000000524", "6B", "C9DFDB625ADA4B5E86049F85A0237627B59524F52BD499B4C5482C1EE012D61A1446E9383CC0B7EE2922D323A5ECDA12941EA8177CFA512DA6B5B7663A89B793B10D314CBB776EB96D0B1734EDE7E1591713915E9991B7B4E8A017A6901279AEBDD6136C9FE7E0C6CBF94C77FA606B629D00B1F890473905EB4DAD1AD93B29C2C1829A82F880B08986B9387611EE409D", "03"));
            LoadCAPublicKeys keys = new LoadCAPublicKeys();
            keys.PublicKeyList = list;
            return keys;
        }

        /// <summary>
        /// Posts a createChargeslip request for an approved transaction. It uses the merchant and
        /// terminal ids saved by doTransaction and the given URL, and returns the raw reply. The
        /// signId, UUID, imei, serialNo, tipAmount and rating values are fixed literals sent on
        /// every call.
        /// </summary>
        private string CreateChargeSlip(string pan, string responsecode, string authcode, string pinblock, string signaturerequired, string txnid, string serverURL)
        {
            Console.WriteLine("SDK::Creating Chargeslip");
            try
            {
                this.postData = "";
                this.postData = "method=createChargeslip&transactionId=" + txnid + "&responseCode=" + responsecode + "&AuthCode=" + authcode + "&signId=?&UUID=00000000-0000-0000-0000-000000000000&mid=" + getmid + "&tid=" + gettid + "&imei=000000000000000&serialNo=89889u8uhin&pinBlock=" + pinblock + "&pan=" + pan + "&tipAmount=0&rating=-1";
                // rspData is cleared before the call. If Send_Receive throws, the method therefore
                // returns "" rather than an earlier reply.
                this.rspData = "";
                this.rspData = COMM.Send_Receive(this.postData, serverURL);
                Utility.create_Log(MaskLogData(this.postData), this.rspData, "");
            }
            catch (Exception exception)
            {
                // On failure the error is logged with the masked body, and postData is replaced by
                // the exception message.
                Console.WriteLine("SDK::Error Message {0}", exception.Message);
                Utility.create_Log(MaskLogData(this.postData), this.rspData, exception.Message);
                this.postData = exception.Message;
            }
            return this.rspData;
        }

        /// <summary>
        /// Replaces the value of sensitive form fields with "****" before logging. For example,
        /// "mid=5&amp;pan=1234&amp;pinBlock=" becomes "mid=5&amp;pan=****&amp;pinBlock=". An empty
        /// value is left as it is, because the '=' must not be the last character.
        /// </summary>
        private static string MaskLogData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }
            // Key matching is exact and case-sensitive. "AuthCode" and "authCode" are not in the
            // list, so those values are logged as they are.
            string[] maskedFields = new string[] { "cardData", "customField5", "customField6", "customField7", "pinBlock", "pan" };
            string[] pairs = data.Split('&');
            for (int i = 0; i < pairs.Length; i++)
            {
                int index = pairs[i].IndexOf('=');
                // A pair with no '=' or with '=' as its first character is left unchanged, since
                // index must be greater than 0.
                if ((index > 0) && (index < pairs[i].Length - 1) && (Array.IndexOf(maskedFields, pairs[i].Substring(0, index)) >= 0))
                {
                    pairs[i] = pairs[i].Substring(0, index + 1) + "****";
                }
            }
            return string.Join("&", pairs);
        }

        /// <summary>
        /// Maps an environment name to a server URL constant. Matching is exact and case-sensitive,
        /// so "prod", or any name not listed, falls to the default.
        /// </summary>
        private string getURL(string ENV_VAR)
        {
            string url = "";
            switch (ENV_VAR)
            {
                case "DEVELOPMENT":
                    url = Constants.MPOS_CIV_SERVER_URL;
                    break;

                case "TESTING":
                    url = Constants.MPOS_ST_SERVER_URL;
                    break;

                case "PRE_PROD":
                    url = Constants.MPOS_PRE_PROD_SERVER_URL;
                    break;

                case "PROD":
                    url = Constants.MPOS_PROD_SERVER_URL;
                    break;

                // Unknown names use the same constant as "TESTING" instead of failing.
                default:
                    url = Constants.MPOS_ST_SERVER_URL;
                    break;
            }
            return url;
        }
    }
}
