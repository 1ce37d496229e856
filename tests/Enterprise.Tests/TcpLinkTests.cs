/*
 * Covers the TCP link: a shared initialised service for the base class's tests, single runs with
 * the unattended setting or with no terminal at all, and direct calls to the JSON reply parsers,
 * which need no service.
 */
using System.Linq;
using DORRERIO.ServiceModel;
using Xunit;
using static Enterprise.Tests.ServiceRun;

namespace Enterprise.Tests
{
    /// <summary>
    /// ConnectionMode 1, with the terminal stand-in connected.
    /// </summary>
    public class TcpLinkTests : LinkTests, IClassFixture<TcpLinkTests.Initialized>
    {
        public class Initialized : ServiceRun
        {
            /// <summary>
            /// Launch has already waited for the terminal's "Socket connected" log line, so
            /// Initialize goes over an open connection.
            /// </summary>
            public Initialized() : base("tcp") { Call("Initialize"); }
        }

        public TcpLinkTests(Initialized run) { this.run = run; }
    }

    public class TcpLinkUnattendedTests
    {
        [Fact]
        public void UnattendedSaleCarriesTheMerchantIdAsEid()
        {
            // The extra pair sets UnAttendedTerminal to true in the copied config, and the run is
            // disposed at the end of the test.
            using (var run = new ServiceRun("tcp", "UnAttendedTerminal", "true"))
            {
                run.Call("Initialize");

                var result = run.Call("DoTransaction", Financial("Sale", 500));

                Assert.Equal("false", Value(result, "IsError"));
                Assert.Equal("00", Value(result, "ResponseCode"));
                // Checks the last request line the terminal printed, which is the sale's, for the
                // eid field.
                Assert.Contains("\"eid\":\"1000000001\"", run.TerminalOutput.ToString().Split('\n').Last(l => l.StartsWith("<- ")));
            }
        }

        [Fact]
        public void WithoutTerminalOperationsFailAndTheLogSaysOffline()
        {
            // A null link starts no terminal, and the later ConnectionMode pair overrides the 0
            // written for a null link, so the service runs in TCP mode with nothing connected.
            using (var run = new ServiceRun(null, "ConnectionMode", "1"))
            {
                Assert.Equal("true", Value(run.Call("Initialize"), "IsError"));
                // TestCommunication's result element holds bare boolean text instead of child
                // fields.
                Assert.Equal("false", run.Call("TestCommunication").Value);
                Assert.Contains("Connection offline", run.LogText());
            }
        }
    }

    /// <summary>
    /// The JSON reply parsers, on the replies they must refuse or read in part.
    /// </summary>
    public class TcpReplyTests
    {
        [Fact]
        public void LoginReplyWithOverlongEidIsRefused()
        {
            // The eid has eleven characters, one more than the 1000000001 that the unattended test
            // expects.
            Assert.False(new PosStaticData().TryParseJSON("{\"eid\":\"10000000012\",\"termData\":\"TERM0001\",\"cfgVersion\":\"STUB0100\"}"));
        }

        [Fact]
        public void PingReplyWithoutRcIsRefused()
        {
            Assert.False(new GenericVASData().TryParseJSON("{}"));
        }

        [Fact]
        public void MalformedTransactionReplyThrows()
        {
            // Truncated JSON ends in an exception rather than a false return.
            Assert.ThrowsAny<System.Exception>(() => new LocalTransactionData(MessageType.FinancialTransaction).TryParseJSON("{\"txn\":"));
        }

        [Fact]
        public void RefusedEmvTransactionReplyBecomesZ7()
        {
            var data = new LocalTransactionData(MessageType.FinancialTransaction);

            Assert.True(data.TryParseJSON("{\"txn\":{\"receipt\":\"000001\",\"rc\":\"05\",\"batchNo\":\"01\",\"ota\":\"0\"},\"emv\":{\"aid\":\"A0\"}}"));
            Assert.Equal("Z7", data.ResponseCode);
            Assert.False(data.HasLoyaltyInfo);
        }

        [Fact]
        public void BatchCloseWithUnreadableCountHasNoEntries()
        {
            var data = new BatchCloseData();

            // The batchCount "x" cannot be read, yet the parse succeeds with zero transactions.
            Assert.True(data.TryParseJSON("{\"currentBatchNo\":\"000001\",\"rc\":\"00\",\"batchCount\":\"x\",\"batchEntries\":\"1#49\"}"));
            Assert.Equal(0, data.TransactionsCount);
        }

        [Fact]
        public void BatchTotalsWithoutTotalsAreRefused()
        {
            Assert.False(new BatchTotalsData().TryParseJSON("{\"currentBatchNo\":\"000001\"}"));
        }
    }
}
