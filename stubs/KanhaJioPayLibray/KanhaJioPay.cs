// Stand-in for KanhaJioPayLibray, the card reader's SDK, and for the USB card reader itself.
// Only the members PlugNPlay uses. The reader is plugged in when the environment variable
// KANHA_READER names an existing file of key=value lines (SerialNumber, TransactionType, MsrTrackData,
// MsrKsn, MsrPan, PinBlock, PinKSN, Failure, PinFailure; any other key is an EMV tag), and it answers
// every request at once, on the caller's thread, from that file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using KanhaJioPayLibray.Responses;

namespace KanhaJioPayLibray.KanhaJioPayApi
{
    public enum RequestType
    {
        READ_ALL,
        GETPIN,
        LOAD_FINANCIAL_OUTCOME,
        STOP_TERMINATE_CHIP_SESSION,
        GET_DONGLE_ID,
        CLEAR_CONTACT_PUBLIC_KEY_LIST,
        CLEAR_EMV_APPLICATION_LIST,
        SET_CONTACT_PUBLIC_KEY_LIST,
        ACTIVE_FIRMWARE_INFO_RESPONSE
    }

    public interface IDeviceResponseListener
    {
        void ProcessResponse(DeviceResponse respObj);
    }

    public class DeviceResponse
    {
        public string Category { get; set; }
        public RequestType ReuestType { get; set; }
        public object ResponseObj { get; set; }
    }

    public class KanhaJioPay
    {
        private static KanhaJioPay instance;
        private IDeviceResponseListener listener;
        private string readerFile;
        private bool connected;

        public static KanhaJioPay GetInstance()
        {
            if (instance == null)
            {
                instance = new KanhaJioPay();
            }
            return instance;
        }

        public void RegisterListener(IDeviceResponseListener listener)
        {
            this.listener = listener;
        }

        public void Connect()
        {
            this.readerFile = Environment.GetEnvironmentVariable("KANHA_READER");
            this.connected = File.Exists(this.readerFile);
        }

        public bool IsConnected()
        {
            return this.connected;
        }

        public void Disconnect()
        {
            this.connected = false;
        }

        public void SendRequest(RequestType type, object request)
        {
            StringDictionary reader = new StringDictionary();
            foreach (string line in File.ReadAllLines(this.readerFile))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    reader[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            DeviceResponse response = new DeviceResponse { Category = "success", ReuestType = type };
            string failure = null;
            if (type == RequestType.READ_ALL)
            {
                failure = reader["Failure"];
                response.ResponseObj = new ReadAllResponse(reader);
            }
            else if (type == RequestType.GETPIN)
            {
                failure = reader["PinFailure"];
                response.ResponseObj = new PinResponse { PinBlock = reader["PinBlock"], PinKSN = reader["PinKSN"] };
            }
            else if (type == RequestType.ACTIVE_FIRMWARE_INFO_RESPONSE)
            {
                response.ResponseObj = new DeviceInfoResponse { SerialNumber = reader["SerialNumber"] };
            }
            if (failure != null)
            {
                response.Category = "failure";
                response.ResponseObj = new FailureResponse { GetResponse = failure };
            }
            this.listener.ProcessResponse(response);
        }
    }
}

namespace KanhaJioPayLibray.Requests
{
    public class ReadAllRequest
    {
        public string Amount { get; set; }
        public string TimeOut { get; set; }
    }

    public class PINRequest
    {
        public string Last4Digit { get; set; }
        public string PinFormat { get; set; }
    }

    public class EMVIssuerScript
    {
        public string AuthorizationCode { get; set; }
        public string IssuerAuthenticationData { get; set; }
        public string AuthorizationResponseCode { get; set; }
        public string IssuerScript71 { get; set; }
        public string IssuerScript72 { get; set; }
    }

    public class StopEMVTransaction
    {
        public string StopTransaction { get; set; }
    }

    public class AIDParameters
    {
        public AIDParameters(params string[] fields)
        {
        }
    }

    public class LoadAIDList
    {
        public List<AIDParameters> AIDList { get; set; }
    }

    public class CAPublicKeyParameters
    {
        public CAPublicKeyParameters(string rid, string keyIndex, string modulus, string exponent)
        {
        }
    }

    public class LoadCAPublicKeys
    {
        public List<CAPublicKeyParameters> PublicKeyList { get; set; }
    }
}

namespace KanhaJioPayLibray.Responses
{
    public class ReadAllResponse
    {
        public ReadAllResponse(StringDictionary reader)
        {
            this.GetTagValue = reader;
            this.SerialNumber = reader["SerialNumber"];
            this.TransactionType = reader["TransactionType"];
            this.MsrTrackData = reader["MsrTrackData"];
            this.MsrKsn = reader["MsrKsn"];
            this.MsrPan = reader["MsrPan"];
        }

        public string SerialNumber { get; }
        public string TransactionType { get; }
        public string MsrTrackData { get; }
        public string MsrKsn { get; }
        public string MsrPan { get; }

        /// <summary>EMV tag values by tag; null for a tag the card lacks.</summary>
        public StringDictionary GetTagValue { get; }
    }

    public class DeviceInfoResponse
    {
        public string SerialNumber { get; set; }
    }

    public class PinResponse
    {
        public string PinBlock { get; set; }
        public string PinKSN { get; set; }
    }

    public class FailureResponse
    {
        public string GetResponse { get; set; }
    }
}
