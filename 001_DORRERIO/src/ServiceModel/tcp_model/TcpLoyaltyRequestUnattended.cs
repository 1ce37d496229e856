/*
 * Extends the loyalty request with an eid for unattended terminals; the base constructor fills
 * every other field first, and eid is serialized alongside them.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    // Represents as a TCP Loyalty Request Unattended SDK Message
    public class TcpLoyaltyRequestUnattended : TcpLoyaltyRequest, TcpRequestUnattended
    {
        public string eid { get; set; }

        public TcpLoyaltyRequestUnattended(char _loyaltyScheme, char _eTxnType, string _iECRRefNo, long _llAmount, string _iReceiptNo, string _szCashier, char _bUseTermPrinter, string _eid)
        : base(_loyaltyScheme, _eTxnType, _iECRRefNo, _llAmount, _iReceiptNo, _szCashier, _bUseTermPrinter)
        {
            this.eid = _eid;
        }
    }
}
