using System.IO;
using System.Text;
using VelraNia;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// Epay as the POS host calls it, against the card terminal's driver stand-in.
    /// </summary>
    public class EpayTests
    {
        static string Pay(string input)
        {
            StringBuilder reply;
            Assert.True(Epay.DoEpayTransaction(0, input, out reply));
            return reply.ToString();
        }

        [Fact]
        public void PaymentIsApprovedWithTheCardNumberMasked()
        {
            string reply = Pay("1#12.50");

            Assert.StartsWith("{\"success\":true,\"respCode\":\"00\",\"accNum\":\"411**********111\"", reply);
        }

        [Fact]
        public void ReferencedTransactionCarriesTheCallersReferenceBack()
        {
            Assert.Contains("\"refNum\":\"INV-778\"", Pay("4#3.00#INV-778"));
        }

        [Fact]
        public void ZeroAmountIsRefusedWithTheDriversText()
        {
            Assert.StartsWith("{\"success\":false,\"error\":\"Transaction amount should be greater than 0\",\"respCode\":\"1008\"", Pay("1#0.00"));
        }

        [Fact]
        public void UnknownTransactionTypeAnswersAnErrorInsteadOfThrowing()
        {
            StringBuilder reply;

            Assert.False(Epay.DoEpayTransaction(0, "2#1.00", out reply));
            Assert.Equal("{\"success\":false,\"error\":\"Error in communication\"}", reply.ToString());
        }

        [Fact]
        public void DriverCodeMapsToItsTextAndAnUnknownOneToCommunicationError()
        {
            Assert.Equal("Transaction interrupted by user", Epay.GetError("2007"));
            Assert.Equal("Error in communication", Epay.GetError("9999"));
        }

        [Fact]
        public void ReplyFileIsDeletedOnceRead()
        {
            int before = Directory.GetFiles(Path.GetTempPath(), "Epay*.txt").Length;

            Pay("1#1.00");

            Assert.Equal(before, Directory.GetFiles(Path.GetTempPath(), "Epay*.txt").Length);
        }
    }
}
