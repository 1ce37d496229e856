using System.Linq;
using Xunit;
using static Enterprise.Tests.ServiceRun;

namespace Enterprise.Tests
{
    /// <summary>
    /// Every operation of EDPOSSVR through the link that a derived class starts, the terminal
    /// stand-in on its far end.
    /// </summary>
    public abstract class LinkTests
    {
        protected ServiceRun run;

        [Fact]
        public void InitializeReturnsTheTerminalsData()
        {
            var result = run.Call("Initialize");

            Assert.Equal("false", Value(result, "IsError"));
            Assert.Equal("1000000001", Value(result, "MerchantId"));
            Assert.Equal("TERM0001", Value(result, "TerminalId"));
            Assert.Equal("STUB0100", Value(result, "TerminalVersion"));
        }

        [Fact]
        public void TestCommunicationAnswersTrue()
        {
            Assert.Equal("true", run.Call("TestCommunication").Value);
        }

        [Fact]
        public void SaleIsApproved()
        {
            var result = run.Call("DoTransaction", Financial("Sale", 1250));

            Assert.Equal("false", Value(result, "IsError"));
            Assert.Equal("00", Value(result, "ResponseCode"));
            Assert.Equal("49", Value(result, "TransactionType"));
            Assert.Matches("^[0-9]{6}$", Value(result, "ReceiptNumber"));
        }

        [Fact]
        public void LoyaltyInquiryAndRedemptionReportBalanceAndPoints()
        {
            var inquiry = run.Call("DoTransaction", Loyalty("LoyaltyInquiry", 0));
            int balance = int.Parse(Value(inquiry, "Balance"));

            var redemption = run.Call("DoTransaction", Loyalty("LoyaltyRedemption", 300));

            Assert.Equal("false", Value(inquiry, "IsError"));
            Assert.Equal("true", Value(redemption, "HasLoyaltyInfo"));
            Assert.Equal("300", Value(redemption, "PointsConsumed"));
            Assert.Equal((balance - 300).ToString(), Value(redemption, "Balance"));
        }

        [Fact]
        public void AskBatchTotalsCountsWhatWasSoldAndRefunded()
        {
            var before = run.Call("AskBatchTotals");
            run.Call("DoTransaction", Financial("Sale", 700));
            var refund = run.Call("DoTransaction", Financial("Refund", 400));

            var after = run.Call("AskBatchTotals");

            Assert.Equal("00", Value(refund, "ResponseCode"));
            Assert.Equal("false", Value(after, "IsError"));
            Assert.Equal(int.Parse(Value(before, "SalesCount")) + 1, int.Parse(Value(after, "SalesCount")));
            Assert.Equal(long.Parse(Value(before, "SalesAmount")) + 700, long.Parse(Value(after, "SalesAmount")));
            Assert.Equal(long.Parse(Value(before, "RefundsAmount")) + 400, long.Parse(Value(after, "RefundsAmount")));
        }

        [Fact]
        public void DoBatchCloseListsTheEntriesAndTotals()
        {
            string receipt = Value(run.Call("DoTransaction", Financial("Sale", 900)), "ReceiptNumber");
            var totals = run.Call("AskBatchTotals");

            var result = run.Call("DoBatchClose");

            Assert.Equal("false", Value(result, "IsError"));
            Assert.Equal("00", Value(result, "ResponseCode"));
            var entry = result.Descendants().Single(e => e.Name.LocalName == "TransactionInfo" && Value(e, "ReceiptNumber") == receipt);
            Assert.Equal("900", Value(entry, "Amount"));
            Assert.Equal(Value(totals, "SalesAmount"), Value(result, "SalesAmount"));
            Assert.Equal("0", Value(run.Call("AskBatchTotals"), "SalesCount"));
        }
    }
}
