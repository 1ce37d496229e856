/*
 * Builds a payment TransactionRequest from ECR inputs. Amounts go out as JSON numbers, while the
 * installment-style counts become two-digit strings or null when not positive. The base class null
 * handling then drops those null keys from the JSON.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    // Represents as a TCP Transaction Request SDK Message
    public class TcpTransactionRequest : TcpRequestBase
    {
        public string msgType       { get; set; }
        public string ecrRefNo      { get; set; }
        public string receipt       { get; set; }
        public char txnType         { get; set; }
        /// <summary>
        /// amount and tipAmount are longs and are always serialized, zero included, because a long
        /// is never null.
        /// </summary>
        public long amount          { get; set; }
        public long tipAmount       { get; set; }
        public string installments  { get; set; }
        public string postdating    { get; set; }
        public string instPart      { get; set; }
        public string cashier       { get; set; }
        public string authId        { get; set; }
        public char lpr             { get; set; }

        public TcpTransactionRequest(string _ecrRefNo, string _receipt, char _txnType, long _amount, long _tipAmount, int _installments, int _postdating, int _instPart, string _cashier, string _authId, char _lpr)
        {
            this.msgType        = "TransactionRequest";
            this.lpr            = _lpr;
            this.ecrRefNo       = _ecrRefNo;
            this.receipt        = _receipt;
            this.txnType        = _txnType;
            this.amount         = _amount;
            this.tipAmount      = _tipAmount;
            // Example: 3 becomes "03" and 12 stays "12", while 0 or -1 becomes null; a value above
            // 99 keeps all its digits because PadLeft never truncates.
            this.installments   = _installments   > 0 ? _installments.ToString().PadLeft(2, '0')    : null;
            this.postdating     = _postdating     > 0 ? _postdating.ToString().PadLeft(2, '0')      : null;
            this.instPart       = _instPart       > 0 ? _instPart.ToString().PadLeft(2, '0')        : null;
            this.cashier        = _cashier;
            this.authId         = _authId;
            this.lpr            = _lpr;
        } 
    }
}
