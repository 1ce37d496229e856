/*
 * Runs Initialize and DoTransaction against a service whose terminal link goes over a pty pair,
 * and checks what the PaymentTerminal process receives. The first class shares one initialised
 * service across its tests, and the second shares one that is never initialised. Refusal tests
 * read run.Requests before and after a call, so equal counts mean the service answered with an
 * error without writing a frame to the terminal.
 */
using System.Linq;
using Xunit;
using static Enterprise.Tests.ServiceRun;

namespace Enterprise.Tests
{
    /// <summary>
    /// ConnectionMode 0: over the pty to the terminal stand-in, and the refusals that send nothing.
    /// </summary>
    public class SerialLinkTests : LinkTests, IClassFixture<SerialLinkTests.Initialized>
    {
        public class Initialized : ServiceRun
        {
            /// <summary>
            /// Initialize runs once, when xUnit builds the class fixture, so every test in the
            /// class starts on an initialised service and also sees requests that earlier tests
            /// sent.
            /// </summary>
            public Initialized() : base("serial") { Call("Initialize"); }
        }

        public SerialLinkTests(Initialized run) { this.run = run; }

        [Fact]
        public void CancelWithTheSalesReceiptNumberVoidsIt()
        {
            // The receipt number comes from the sale's reply, so the cancel refers to a
            // transaction the terminal has actually made.
            string receipt = Value(run.Call("DoTransaction", Financial("Sale", 800)), "ReceiptNumber");

            var result = run.Call("DoTransaction", Financial("Cancel", 800, receipt));

            Assert.Equal("false", Value(result, "IsError"));
            Assert.Equal("00", Value(result, "ResponseCode"));
            Assert.Equal(receipt, Value(result, "ReceiptNumber"));
        }

        [Fact]
        public void CancelWithoutReceiptNumberIsRefusedUnsent()
        {
            int sent = run.Requests;

            // Financial writes a nil ReceiptNumber element, and removing it leaves the request
            // with no ReceiptNumber element at all.
            var result = run.Call("DoTransaction", Financial("Cancel", 800).Replace("<a:ReceiptNumber i:nil=\"true\"/>", ""));

            Assert.Equal("true", Value(result, "IsError"));
            Assert.Equal(sent, run.Requests);
        }

        [Fact]
        public void OfflineSaleWithoutAuthIdIsRefusedUnsent()
        {
            int sent = run.Requests;

            Assert.Equal("true", Value(run.Call("DoTransaction", Financial("OfflineSale", 800, authId: "")), "IsError"));
            Assert.Equal(sent, run.Requests);
        }

    }

    /// <summary>
    /// A service that no till has initialised yet.
    /// </summary>
    public class SerialLinkRefusalTests : IClassFixture<SerialLinkRefusalTests.Fresh>
    {
        public class Fresh : ServiceRun
        {
            public Fresh() : base("serial") { }
        }

        readonly ServiceRun run;

        public SerialLinkRefusalTests(Fresh run) { this.run = run; }

        [Fact]
        public void DoTransactionBeforeInitializeIsRefusedUnsent()
        {
            Assert.Equal("true", Value(run.Call("DoTransaction", Financial("Sale", 100)), "IsError"));
            Assert.Equal(0, run.Requests);
        }

        [Fact]
        public void CallerNotInPermitEndpointsIsRefused()
        {
            Assert.Equal("true", Value(run.Call("Initialize", from: "127.0.0.2"), "IsError"));
            Assert.Contains("Unauthorized client 127.0.0.2", run.LogText());
        }
    }
}
