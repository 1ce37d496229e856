/*
 * Builds a loyalty TransactionRequest. Placeholder inputs are turned into null, and the null
 * handling on the base class then leaves those keys out of the JSON.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    // Represents as a TCP Loyalty Payment Request SDK Message
    public class TcpLoyaltyRequest : TcpRequestBase
    {
        public string msgType                { get; set; }
        public char   txnType                { get; set; }
        public string iECRRefNo              { get; set; }
        public string llAmount               { get; set; }
        public string iReceiptNo             { get; set; }
        public string szCashier              { get; set; }
        public char   lpr                    { get; set; }

        public TcpLoyaltyRequest(char _loyaltyScheme, char _eTxnType, string _iECRRefNo, long _llAmount, string _iReceiptNo, string _szCashier, char _bUseTermPrinter)
        {
            this.msgType    = "TransactionRequest";
            this.txnType    = _eTxnType;
            // The string "0" marks a value as not supplied for the ECR reference, receipt number
            // and cashier; any other value is sent unchanged.
            this.iECRRefNo  = _iECRRefNo == "0" ? null : _iECRRefNo;
            // A zero or negative amount becomes null and is omitted; 1250 becomes "1250", sent as
            // a JSON string rather than a number.
            this.llAmount   = _llAmount > 0 ? _llAmount.ToString() : null;
            this.iReceiptNo = _iReceiptNo == "0" ? null : _iReceiptNo;
            this.szCashier  = _szCashier == "0" ? null : _szCashier;
            this.lpr        = _bUseTermPrinter;
        }
    }
}
