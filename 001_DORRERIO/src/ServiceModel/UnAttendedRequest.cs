/*
 * Decorators that add an Eid to an existing financial or loyalty request. TerminalManager passes
 * the stored merchant id as the Eid. Each constructor sets only _component and Eid. ToString
 * rebuilds the frame from the wrapped request's own frame, and ToJSON copies the wrapped values
 * into an unattended JSON record.
 */
using DORRERIO.ServiceModel.tcp_model;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Wraps an existing financial request and adds Eid to its frame. Values, the print flag
    /// included, are read from the wrapped request.
    /// </summary>
    public class UnAttendedFinancialRequest : FinancialRequest
    {
        /// <summary>
        /// The wrapped request, whose values and frame are reused; every member dereferences it, so
        /// it must not be null.
        /// </summary>
        private FinancialRequest _component;

        [FieldLength(10)]
        public string Eid { get; private set; }

        public UnAttendedFinancialRequest(FinancialRequest component, string eid)
        {
            _component = component;
            Eid = eid;
        }

        public override string ToString()
        {
            string innerString = _component.ToString();

            // Substring(1, Length - 4) drops STX and the last three characters, taken here as the
            // print flag, ETX and check character. The flag is added again after the Eid, followed
            // by a new ETX.
            innerString = innerString.Substring(1, innerString.Length - 4)
                + Eid
                + (_component.UseTerminalPrinter ? "T" : "F")
                + '\x3';

            // The check character is computed again over everything after STX, since the old one
            // covered the frame without the Eid.
            innerString += Utilities.CalculateLongitudinalRedundancyCheck(innerString);

            innerString = '\x2' + innerString;
            return innerString;
        }

        public override string ToJSON()
        {
            TcpTransactionRequestUnattended jsonRecord = new TcpTransactionRequestUnattended(
                                                            _component.ECRReferenceNumber
                                                            , _component.ReceiptNumber
                                                            , (char)_component.TransactionType
                                                            , _component.Amount
                                                            , _component.TipAmount
                                                            , _component.Installments
                                                            , _component.PostDating
                                                            , _component.InstPart
                                                            , _component.Cashier
                                                            , _component.AuthId
                                                            , _component.UseTerminalPrinter ? 'T' : 'F'
                                                            , Eid
                                                            );
            

            string result = jsonRecord.ToJSON();

            return result;

        }

    }

    /// <summary>
    /// Visible only inside this assembly; TerminalManager builds it for loyalty requests when the
    /// terminal is unattended.
    /// </summary>
    internal class UnAttendedLoyaltyRequest : LoyaltyRequest
    {
        private LoyaltyRequest _component;

        [FieldLength(10)]
        public string Eid { get; private set; }

        public UnAttendedLoyaltyRequest(LoyaltyRequest component, string eid)
        {
            _component = component;
            Eid = eid;
        }

        public override string ToString()
        {
            string innerString = _component.ToString();

            // Substring(1, Length - 3) drops STX, ETX and the check character but keeps the print
            // flag, so here the flag comes before the Eid. In the financial frame it follows the
            // Eid. A 38-character inner frame leaves 35 characters, to which the Eid and ETX are
            // added.
            innerString = innerString.Substring(1, innerString.Length - 3)
                + Eid
                + '\x3';

            // The check character is recomputed because adding the Eid changes the XOR over the
            // frame.
            innerString += Utilities.CalculateLongitudinalRedundancyCheck(innerString);

            innerString = '\x2' + innerString;
            return innerString;
        }

        public override string ToJSON()
        {
            TcpLoyaltyRequestUnattended jsonRecord = new TcpLoyaltyRequestUnattended(
                                                            (char)_component.LoyaltyScheme
                                                            , (char)_component.TransactionType
                                                            , _component.ECRReferenceNumber
                                                            , _component.Amount
                                                            , _component.ReceiptNumber
                                                            , _component.Cashier
                                                            , _component.UseTerminalPrinter ? 'T' : 'F'
                                                            , Eid);

            return jsonRecord.ToJSON();
        }

    }
}
