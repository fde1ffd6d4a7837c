using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using PayGateway;
using TelveLix;
using Xunit;

// PlugNPlay and the reader keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveLix.Tests
{
    /// <summary>The gateway stand-in, served on a free loopback port while the tests run.</summary>
    public sealed class GatewayFixture : IDisposable
    {
        /// <summary>
        /// Owned by the fixture: stopping it in Dispose ends the loop started in the constructor,
        /// because Serve loops only while IsListening.
        /// </summary>
        private readonly HttpListener listener;

        public GatewayFixture()
        {
            // HttpListener prefixes must end with "/", and the same string is the base of every
            // gateway URL the tests pass to the SDK.
            this.Url = "http://127.0.0.1:" + FreePort() + "/";
            this.listener = Gateway.Start(this.Url);
            // Serve blocks, so it runs on a pool thread and the constructor returns; the task is
            // never awaited.
            Task.Run(() => Gateway.Serve(this.listener));
        }

        public string Url { get; }

        public static int FreePort()
        {
            // Binding port 0 lets the OS choose an unused port, which is read back and released;
            // the timeout test uses such a port with nothing listening on it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            this.listener.Stop();
        }
    }

    public class PlugNPlayTests : IMPOS, IClassFixture<GatewayFixture>, IDisposable
    {
        /// <summary>
        /// Used as the swiped card's MsrTrackData; the log test checks that this exact text never
        /// reaches the log.
        /// </summary>
        private const string TrackData = ";4761739001010119=25122011143804400000?";

        /// <summary>
        /// Base reader file for swipe tests; tests append lines such as TransactionType or Failure,
        /// and a later key overrides an earlier one.
        /// </summary>
        private static readonly string[] SwipedCard = new string[]
        {
            "SerialNumber=KJP-TEST-1", "TransactionType=msr", "MsrTrackData=" + TrackData, "MsrKsn=FFFF9876543210E00001",
            "MsrPan=476173XXXXXX0119", "PinBlock=8E2F3A1B4C5D6E7F", "PinKSN=FFFF9876543210E00002",
        };

        private readonly List<string> responses = new List<string>();
        /// <summary>
        /// GetTempFileName creates the file at once, so each test instance has its own file, which
        /// Dispose deletes.
        /// </summary>
        private readonly string readerFile = Path.GetTempFileName();
        private readonly string gatewayUrl;

        public PlugNPlayTests(GatewayFixture gateway)
        {
            this.gatewayUrl = gateway.Url + "webaxn/plugin?plugin=ipru&";
            // Clearing the variable leaves no reader for a test that never calls PlugInReader,
            // since File.Exists(null) is false in the stub's Connect.
            Environment.SetEnvironmentVariable("KANHA_READER", null);
            // Re-registering in every constructor sends the SDK's responses to the current test's
            // list rather than an earlier instance's.
            PlugNPlay.getInstance().onResponse(this);
        }

        public void onResponse(String response)
        {
            this.responses.Add(response);
        }

        public void Dispose()
        {
            File.Delete(this.readerFile);
        }

        /// <summary>Plugs in a reader described by these lines; a later line overrides an earlier one.</summary>
        private void PlugInReader(IEnumerable<string> lines, params string[] more)
        {
            // Extra lines come after the base lines, and the stub reader assigns keys in file
            // order, so for "TransactionType=fallback" the last value wins.
            File.WriteAllLines(this.readerFile, lines.Concat(more));
            Environment.SetEnvironmentVariable("KANHA_READER", this.readerFile);
        }

        /// <summary>Runs a card sale; returns what the SDK printed, which holds every post it sent.</summary>
        private string CardSale()
        {
            // Console output is redirected so the posts the SDK prints can be searched; the
            // finally block restores the real writer even if the sale throws.
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "125.50", "1001", "TESTING", this.gatewayUrl);
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        private static JsonElement Result(string json)
        {
            return JsonDocument.Parse(json).RootElement.GetProperty("result")[0];
        }

        /// <summary>
        /// Each row is invalid input: an empty mid, an unknown request type, or an empty amount for
        /// 1001 or 1004; the SDK must return the message and notify IMPOS of nothing.
        /// </summary>
        [Theory]
        [InlineData("", "10", "1002", "Please pass the mandatory fields")]
        [InlineData("M1", "10", "9999", "Invalid Request Type code")]
        [InlineData("M1", "", "1001", "Amount should not be empty")]
        [InlineData("M1", "", "1004", "Amount should not be empty")]
        public void InputChecksStopBeforeTheGateway(string mid, string amount, string requestType, string message)
        {
            string answer = PlugNPlay.getInstance().doTransaction("d", mid, "T1", amount, requestType, "TESTING", this.gatewayUrl);

            Assert.Contains(message, answer);
            Assert.Empty(this.responses);
        }

        [Fact]
        public void CardSaleWithNoReaderTellsImposNoDevice()
        {
            // No reader file is set, so exactly one IMPOS response is expected, carrying code
            // 5100.
            PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "10", "1001", "TESTING", this.gatewayUrl);

            Assert.Equal("5100", Result(Assert.Single(this.responses)).GetProperty("responseCode").GetString());
        }

        [Theory]
        [InlineData("1002", "")]
        [InlineData("1004", "10")]
        public void GatewayRequestReturnsTheGatewaysAnswer(string requestType, string amount)
        {
            JsonElement result = Result(PlugNPlay.getInstance().doTransaction("d", "M1", "T1", amount, requestType, "TESTING", this.gatewayUrl));

            Assert.Equal(requestType, result.GetProperty("requestType").GetString());
            Assert.Equal("M1", result.GetProperty("mid").GetString());
            Assert.Equal("T1", result.GetProperty("tid").GetString());
            Assert.Equal(amount, result.GetProperty("amount").GetString());
        }

        [Fact]
        public void GatewayWithAnUntrustedCertificateIsRefused()
        {
            using RSA key = RSA.Create(2048);
            using X509Certificate2 certificate = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using X509Chain chain = new X509Chain();
            Assert.False(chain.Build(certificate));

            Assert.False(COMM.ValidateServerCertificate(null, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void GatewayThatDoesNotAnswerTimesOut()
        {
            // Nothing listens on this freshly released port, and the test expects code 9999 with
            // the timeout message.
            string deadGateway = "http://127.0.0.1:" + GatewayFixture.FreePort() + "/";

            JsonElement result = Result(PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "", "1003", "TESTING", deadGateway));

            Assert.Equal("9999", result.GetProperty("responseCode").GetString());
            Assert.Equal("TIMED OUT. Please try again later.", result.GetProperty("message").GetString());
        }

        [Theory]
        [InlineData("msr", "False")]
        [InlineData("fallback", "True")]
        public void SwipedCardSaleAsksForThePinAndIsApproved(string transactionType, string fallback)
        {
            this.PlugInReader(SwipedCard, "TransactionType=" + transactionType);

            string printed = this.CardSale();

            Assert.Contains("&customField7=8E2F3A1B4C5D6E7F&cardType=021&cardDataType=RI&fallback=" + fallback, printed);
            JsonElement result = Result(Assert.Single(this.responses));
            Assert.Equal("0000", result.GetProperty("responseCode").GetString());
            Assert.NotEqual("", result.GetProperty("rrefNo").GetString());
            Assert.NotEqual("", JsonDocument.Parse(this.responses[0]).RootElement.GetProperty("newToken").GetString());
        }

        [Fact]
        public void ChipCardSalePostsTheTagsAndIsApproved()
        {
            this.PlugInReader(new[] { "TransactionType=icc", "9F26=A1B2C3D4E5F60718", "9F35=22", "9F1E=3132333435363738" });

            string printed = this.CardSale();

            // Posted cardData is tag|value pairs joined by commas, with 9F26 first and 9F1E
            // followed by a further pair.
            Assert.Contains("cardData=9F26|A1B2C3D4E5F60718,", printed);
            Assert.Contains(",9F1E|3132333435363738,", printed);
            Assert.Contains("&cardType=051&", printed);
            Assert.Equal("0000", Result(Assert.Single(this.responses)).GetProperty("responseCode").GetString());
        }

        /// <summary>
        /// In the stub, Failure fails the READ_ALL step and PinFailure fails only the GETPIN step,
        /// and codes 08 and PIN failure 11 both map to 5112.
        /// </summary>
        [Theory]
        [InlineData("Failure=08", "5112", "Transaction has been cancelled by the Customer. Please initiate it again")]
        [InlineData("PinFailure=11", "5112", "PIN Entry cancelled by Customer. Either ask Customer to use a different card or initiate the transaction again.")]
        [InlineData("Failure=09", "5113", "Problem with the card used. Please ask Customer to use a different card & initiate the transaction again.")]
        [InlineData("Failure=07", "5114", "Transaction Time Out")]
        public void ReaderFailureCodesReachImpos(string failure, string responseCode, string message)
        {
            this.PlugInReader(SwipedCard, failure);

            this.CardSale();

            JsonElement result = Result(Assert.Single(this.responses));
            Assert.Equal(responseCode, result.GetProperty("responseCode").GetString());
            Assert.Equal(message, result.GetProperty("message").GetString());
        }

        [Fact]
        public void DongleIdIsTheReadersSerialNumber()
        {
            this.PlugInReader(SwipedCard);

            PlugNPlay.getInstance().getDongleId();

            // The dongle id arrives as the bare SerialNumber value, not as JSON, and it is the
            // only response.
            Assert.Equal(new[] { "KJP-TEST-1" }, this.responses);
        }

        [Fact]
        public void TransactionLogMasksTheCardData()
        {
            // The log name is the current directory plus LOG_FILE_DIRECTORY plus today's date as
            // MM-dd-yyyy; deleting the file first leaves only this sale's lines to read.
            string log = Directory.GetCurrentDirectory() + Constants.LOG_FILE_DIRECTORY + DateTime.Today.ToString("MM-dd-yyyy") + ".txt";
            File.Delete(log);
            this.PlugInReader(SwipedCard);

            this.CardSale();

            string logged = File.ReadAllText(log);
            // Card data, the custom fields and the PIN block must appear as **** in both the
            // posted request and the gateway answer.
            Assert.Contains("cardData=****&customField5=****&customField6=****&customField7=****", logged);
            Assert.Contains("pinBlock=****&pan=****", logged);
            Assert.DoesNotContain(TrackData, logged);
        }
    }
}
