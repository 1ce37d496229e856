/*
 * Holds the fields of a terminal loyalty request as plain string properties, including amount and
 * flag values, with no validation or conversion.
 */
namespace DORRERIO.ServiceModel.tcp_model
{
    internal class TcpAtomicLoyaltyRequest
    {
        public string loyScheme { get; set; }
        public string eTxnType { get; set; }
        public string iECRRefNo { get; set; }
        public string llAmount { get; set; }
        public string iReceiptNo { get; set; }
        public string szCashier { get; set; }
        public string EID { get; set; }
        public string bUseTermPrinter { get; set; }
    }
}
