using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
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
        private readonly HttpListener listener;

        public GatewayFixture()
        {
            this.Url = "http://127.0.0.1:" + FreePort() + "/";
            this.listener = Gateway.Start(this.Url);
            Task.Run(() => Gateway.Serve(this.listener));
        }

        public string Url { get; }

        public static int FreePort()
        {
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

    public class PlugNPlayTests : IMPOS, IClassFixture<GatewayFixture>
    {
        private readonly List<string> responses = new List<string>();
        private readonly string gatewayUrl;

        public PlugNPlayTests(GatewayFixture gateway)
        {
            this.gatewayUrl = gateway.Url + "webaxn/plugin?plugin=ipru&";
            Environment.SetEnvironmentVariable("KANHA_READER", null);
            PlugNPlay.getInstance().onResponse(this);
        }

        public void onResponse(String response)
        {
            this.responses.Add(response);
        }

        private static JsonElement Result(string json)
        {
            return JsonDocument.Parse(json).RootElement.GetProperty("result")[0];
        }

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
            PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "10", "1001", "TESTING", "");

            Assert.Equal("5100", Result(Assert.Single(this.responses)).GetProperty("responseCode").GetString());
        }

        [Fact]
        public void GatewayRequestReturnsTheGatewaysAnswer()
        {
            JsonElement result = Result(PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "", "1002", "TESTING", this.gatewayUrl));

            Assert.Equal("1002", result.GetProperty("requestType").GetString());
            Assert.Equal("M1", result.GetProperty("mid").GetString());
            Assert.Equal("T1", result.GetProperty("tid").GetString());
        }

        [Fact]
        public void GatewayThatDoesNotAnswerTimesOut()
        {
            string deadGateway = "http://127.0.0.1:" + GatewayFixture.FreePort() + "/";

            JsonElement result = Result(PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "", "1003", "TESTING", deadGateway));

            Assert.Equal("9999", result.GetProperty("responseCode").GetString());
            Assert.Equal("TIMED OUT. Please try again later.", result.GetProperty("message").GetString());
        }
    }
}
