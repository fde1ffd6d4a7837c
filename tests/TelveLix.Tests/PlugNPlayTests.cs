using System;
using System.Collections.Generic;
using System.Text.Json;
using TelveLix;
using Xunit;

// PlugNPlay and the reader keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveLix.Tests
{
    public class PlugNPlayTests : IMPOS
    {
        private readonly List<string> responses = new List<string>();

        public PlugNPlayTests()
        {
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
        public void InputChecksStopBeforeTheGateway(string mid, string amount, string requestType, string message)
        {
            string answer = PlugNPlay.getInstance().doTransaction("d", mid, "T1", amount, requestType, "TESTING", "http://127.0.0.1:9/");

            Assert.Contains(message, answer);
            Assert.Empty(this.responses);
        }

        [Fact]
        public void CardSaleWithNoReaderTellsImposNoDevice()
        {
            PlugNPlay.getInstance().doTransaction("d", "M1", "T1", "10", "1001", "TESTING", "");

            Assert.Equal("5100", Result(Assert.Single(this.responses)).GetProperty("responseCode").GetString());
        }
    }
}
