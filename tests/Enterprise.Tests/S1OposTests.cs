using System;
using System.IO;
using System.Text;
using S1OposConnector;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// S1OposCall as the POS host calls it, against the stand-in scale and cash drawer. Each test
    /// starts with no device claimed and nothing on the scale.
    /// </summary>
    public class S1OposTests : IDisposable
    {
        public S1OposTests()
        {
            Main.DataPos.claimedposScale = null;
            Main.DataPos.claimedCashDrawer = null;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_SCALE_WEIGHT", null);
        }

        static string Call(string input, bool returns = true)
        {
            StringBuilder reply;
            Assert.Equal(returns, Main.S1OposCall(0, input, out reply));
            return reply.ToString();
        }

        [Fact]
        public void ReadWeightReturnsWhatIsOnTheScale()
        {
            Environment.SetEnvironmentVariable("STANDIN_SCALE_WEIGHT", "1.235");

            Assert.Equal("{\"success\":true,\"weight\":\"1.235\"}", Call("Scale#StandInScale#readweight"));
        }

        [Fact]
        public void OpenDrawerOpensTheDrawer()
        {
            var error = new StringWriter();
            var standardError = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.Equal("{\"success\":true}", Call("CashDrawer#StandInCashDrawer#opendrawer"));
            }
            finally
            {
                Console.SetError(standardError);
            }
            Assert.Contains("drawer opened", error.ToString());
        }

        [Fact]
        public void UnknownDeviceNameIsNotFound()
        {
            Assert.Equal("{\"success\":false,\"error\":\"Device not found!\"}", Call("Scale#NoSuchScale#readweight", false));
        }

        [Fact]
        public void EmptyScaleTimesOut()
        {
            Assert.Equal("{\"success\":false,\"error\":\"No stable weight within 2000 ms\"}", Call("Scale#StandInScale#readweight", false));
        }

        [Fact]
        public void UnknownCommandAnswersFalseWithoutError()
        {
            Assert.Equal("{\"success\":false}", Call("Scale#StandInScale#tare"));
        }

        [Fact]
        public void InputWithoutCommandIsAnError()
        {
            Assert.StartsWith("{\"success\":false,\"error\":", Call("Scale#StandInScale", false));
        }
    }
}
