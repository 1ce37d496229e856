/*
 * Checks the serial protocol's request framing and reply parsing without a running service.
 * TerminalRequestTests builds requests, renders them with ToString and compares the frames field
 * by field, recomputing the check character with Xor; it also runs ApplyRules with lists of rules.
 * TerminalReplyTests feeds '#'-separated and '%%'-separated reply strings to the parsers and
 * checks what they accept, refuse or fill in, including a round trip through
 * DataContractSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using DORRERIO.ServiceModel;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The frames the service writes and the rules it checks a request against before sending it.
    /// </summary>
    public class TerminalRequestTests
    {
        /// <summary>
        /// Cashier is the one field a test can vary, which is how the LRC test steers the check
        /// character.
        /// </summary>
        static FinancialRequest Sale(string cashier = "7")
        {
            return new FinancialRequest
            {
                ECRReferenceNumber = "42", ReceiptNumber = null, TransactionType = TransactionType.Sale,
                Amount = 1250, Cashier = cashier, AuthId = null
            };
        }

        static int Xor(string text)
        {
            // XOR of every character, starting from 0; each test compares the frame's last
            // character with this value.
            return text.Aggregate(0, (x, c) => x ^ c);
        }

        [Fact]
        public void FinancialFrameIsStxRecordEtxAndLrcOverRecordAndEtx()
        {
            string frame = Sale().ToString();

            // The expected record is spelled out field by field: STX, ten digits for
            // ECRReferenceNumber 42, twelve for amount 1250 and four for cashier 7 among fixed
            // fields, then ETX, 59 characters in all. The check at index 59 covers indices 1 to
            // 58, that is the record and ETX but not STX.
            Assert.Equal("\x02" + "0000000042" + "000000" + "1" + "000000001250" + "000000000000" + "00" + "00" + "0" + "0007" + "000000" + "F" + "\x03",
                frame.Substring(0, 59));
            Assert.Equal(Xor(frame.Substring(1, 58)), frame[59]);
        }

        [Fact]
        public void LrcThatWouldBeCarriageReturnIsSentAsLineFeed()
        {
            // Tries cashier characters 32 to 126 and keeps the first request whose XOR comes to
            // 13, a carriage return; First throws if none does.
            var request = Enumerable.Range(32, 95).Select(c => Sale(((char)c).ToString())).First(r => Xor(r.ToString().Substring(1, 58)) == 13);

            Assert.Equal('\n', request.ToString()[59]);
        }

        [Fact]
        public void UnattendedFrameCarriesTheEidBeforeThePrinterFlag()
        {
            string inner = Sale().ToString();

            string frame = new UnAttendedFinancialRequest(Sale(), "1000000001").ToString();

            // The unattended frame keeps the first 57 characters of the plain frame and inserts
            // the ten-character eid. The printer flag and ETX follow, then a check over everything
            // between STX and the check itself.
            Assert.Equal(inner.Substring(0, 57) + "1000000001" + "F" + "\x03", frame.Substring(0, frame.Length - 1));
            Assert.Equal(Xor(frame.Substring(1, frame.Length - 2)), frame[frame.Length - 1]);
            var printing = Sale();
            printing.UseTerminalPrinter = true;
            // With UseTerminalPrinter set, the flag after the eid is T instead of F.
            Assert.Equal("1000000001T\x03", new UnAttendedFinancialRequest(printing, "1000000001").ToString().Substring(57, 12));
        }

        [Fact]
        public void FramesSendUnassignedReferenceReceiptCashierAndAuthIdAsZeros()
        {
            var loyalty = new LoyaltyRequest { TransactionType = TransactionType.LoyaltyInquiry, LoyaltyScheme = LoyaltyScheme.AlphaBonus };
            var sale = new FinancialRequest { TransactionType = TransactionType.Sale, Amount = 1250 };

            // Unset fields render as zeros of their width: ten for the reference, six for the
            // receipt and four for the cashier. The loyalty comparison starts at index 3 and the
            // sale comparison at index 1.
            Assert.Equal("0000000000" + "000000000000" + "000000" + "0000" + "F", loyalty.ToString().Substring(3, 33));
            Assert.Equal("0000000000" + "000000" + "1" + "000000001250" + "000000000000" + "00" + "00" + "0" + "0000" + "000000" + "F", sale.ToString().Substring(1, 57));
        }

        [Fact]
        public void ApplyRulesClearsIsValidWhenAnyRuleFails()
        {
            // IsValid starts true, so the test shows that ApplyRules clears it rather than just
            // leaving a default; this Cancel has no ReceiptNumber.
            var cancel = new FinancialRequest { TransactionType = TransactionType.Cancel, Amount = 100, IsValid = true };

            cancel.ApplyRules(new List<IRule<Request>> { new RuleAmount(), new RuleReceiptNo() });

            Assert.False(cancel.IsValid);
        }

        [Fact]
        public void ApplyRulesKeepsIsValidWhenEveryRuleHolds()
        {
            // An OfflineSale with an amount and a six-character AuthId passes both rules and keeps
            // IsValid true.
            var offline = new FinancialRequest { TransactionType = TransactionType.OfflineSale, Amount = 100, AuthId = "123456", IsValid = true };

            offline.ApplyRules(new List<IRule<Request>> { new RuleAmount(), new RuleAuthId() });

            Assert.True(offline.IsValid);
        }
    }

    /// <summary>
    /// The serial reply parsers, on the replies they must refuse or read in part.
    /// </summary>
    public class TerminalReplyTests
    {
        /// <summary>
        /// A financial reply of 19 '#'-separated tokens. The tests below derive other replies from
        /// it by replacing or appending tokens.
        /// </summary>
        const string Financial = "000001#1#00#000001#000001#1213172621#261213000001#007919#014#0#411111******1111#VISA#HOLDER#001#T#A0000000031010#VISACREDIT#975F#T";

        [Fact]
        public void FinancialReplyOfNineteenTokensHasNoLoyaltyInfo()
        {
            var data = new LocalTransactionData(MessageType.FinancialTransaction);

            Assert.True(data.TryParse(Financial));
            Assert.False(data.HasLoyaltyInfo);
        }

        [Fact]
        public void AtomicLoyaltyReplyReadsTheLoyaltyTokens()
        {
            var data = new LocalTransactionData(MessageType.AtomicLoyaltyTransaction);

            Assert.True(data.TryParse(Financial.Replace("#1#", "#I#") + "#T#B#00#0#300#4700#0#0#300"));
            Assert.Equal(LoyaltyScheme.AlphaBonus, data.LoyaltyScheme);
            Assert.Equal(4700, data.Balance);
        }

        [Fact]
        public void RefusedEmvReplyWithoutIccValidationBecomesZ7()
        {
            var data = new LocalTransactionData(MessageType.FinancialTransaction);

            // The third token becomes 05 and the last token changes from T to F. The parse still
            // succeeds, but the response code comes out as Z7.
            Assert.True(data.TryParse(Financial.Replace("#00#", "#05#").Substring(0, Financial.Length - 1) + "F"));
            Assert.Equal("Z7", data.ResponseCode);
        }

        [Fact]
        public void ReplyWithTooFewTokensIsRefused()
        {
            Assert.False(new LocalTransactionData(MessageType.FinancialTransaction).TryParse("000001#1#00"));
        }

        [Fact]
        public void RecurringSaleWithShortRecurringIdIsRefused()
        {
            // The second token becomes C, and a twentieth token of three characters is appended.
            Assert.False(new LocalTransactionData(MessageType.FinancialTransaction).TryParse(Financial.Replace("#1#", "#C#") + "#123"));
        }

        [Fact]
        public void TransactionDataIsOnlyForFinancialAndLoyaltyRequests()
        {
            // BatchTransaction is rejected in the constructor, before any parse.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => new LocalTransactionData(MessageType.BatchTransaction));
        }

        [Fact]
        public void BatchCloseWithMoreEntriesThanItsCountIsRefused()
        {
            string entry = "000001#49#900#0#1#0#0#0#000001#007919#014#1213172621#411111******1111#VISA#001#0007";
            string totals = new string('0', 60);

            // Sections are separated by %%: four header values, then entries, then two 60-digit
            // totals. Here two copies of one entry follow the header, and the parse is refused.
            Assert.False(new BatchCloseData().TryParse("000001%%00%%007919%%001%%" + entry + "%%" + entry + "%%" + totals + "%%" + totals));
        }

        [Fact]
        public void BatchCloseKeepsItsEntriesThroughTheDataContract()
        {
            string entry = "000001#49#900#0#1#0#0#0#000001#007919#014#1213172621#411111******1111#VISA#001#0007";
            var data = new BatchCloseData();
            Assert.True(data.TryParse("000001%%00%%007919%%001%%" + entry + "%%" + new string('0', 60) + "%%" + new string('0', 60)));
            var serializer = new DataContractSerializer(typeof(BatchCloseData));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, data);
            // Rewinds the stream so ReadObject reads what WriteObject wrote.
            stream.Position = 0;

            Assert.Equal("000001", ((BatchCloseData)serializer.ReadObject(stream)).TransactionDetails[0].ReceiptNumber);
        }

        [Fact]
        public void BatchCloseOfHeaderOnlyHasNoEntries()
        {
            var data = new BatchCloseData();

            // Three header values with nothing after them still parse.
            Assert.True(data.TryParse("000001%%00%%007919"));
            Assert.Equal(0, data.TransactionsCount);
        }

        [Fact]
        public void BatchTotalsShorterThanSixtyDigitsAreRefused()
        {
            // After the '#' come 15 digits, fewer than sixty.
            Assert.False(new BatchTotalsData().TryParse("000001#001000000001250"));
        }

        [Fact]
        public void LoginReplyWithOverlongMerchantIdIsRefused()
        {
            // The first token has eleven characters.
            Assert.False(new PosStaticData().TryParse("10000000012#TERM0001#STUB0100"));
        }

        [Fact]
        public void PingReplyXXParsesButIsNotOk()
        {
            var data = new GenericVASData();

            Assert.True(data.TryParse("XX"));
            Assert.False(data.IsOK());
        }
    }
}
