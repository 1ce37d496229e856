/*
 * Settable, data-contract form of a parsed transaction response, which LocalTransactionData fills
 * property by property by matching names; its field widths mirror that class.
 */
using System.Runtime.Serialization;

namespace DORRERIO.ServiceModel
{
    [DataContract]
    public class TransactionData
    {
        public TransactionData()
        {
        }

        [DataMember]
        public bool IsError { get; set; }

        [DataMember]
        [FieldLength(6)]
        public string ReceiptNumber { get; set; }

        [DataMember]
        [FieldLength(1)]
        public int TransactionType { get; set; }

        [DataMember]
        [FieldLength(2)]
        public string ResponseCode { get; set; }

        [DataMember]
        [FieldLength(6)]
        public int BatchNumber { get; set; }

        [DataMember]
        [FieldLength(6)]
        public string STANumber { get; set; }

        [DataMember]
        [FieldLength(10)]
        public string Timestamp { get; set; }

        [DataMember]
        [FieldLength(12)]
        public string RRNumber { get; set; }

        [DataMember]
        [FieldLength(6)]
        public string AuthId { get; set; }

        [DataMember]
        [FieldLength(3)]
        public string BankId { get; set; }

        [DataMember]
        [FieldLength(1)]
        public int OnTopAmount { get; set; }

        [DataMember]
        [FieldLength(19)]
        public string PANumber { get; set; }

        [DataMember]
        [FieldLength(16)]
        public string CardProduct { get; set; }

        [DataMember]
        [FieldLength(28)]
        public string CardHolder { get; set; }

        [DataMember]
        [FieldLength(3)]
        public string TRMCode { get; set; }

        [DataMember]
        [FieldLength(1)]
        public bool HasEMVInfo { get; set; }

        [DataMember]
        [FieldLength(32)]
        public string AppId { get; set; }

        [DataMember]
        [FieldLength(16)]
        public string AppName { get; set; }

        [DataMember]
        [FieldLength(21)]
        public string Cryptogram { get; set; }

        [DataMember]
        [FieldLength(1)]
        public bool IsICCValidated { get; set; }

        [DataMember]
        [FieldLength(60)]
        public string RecurringId { get; set; }

        [DataMember]
        [FieldLength(1)]
        public bool HasLoyaltyInfo { get; set; }

        [DataMember]
        [FieldLength(1)]
        public int LoyaltyScheme { get; set; }

        [DataMember]
        [FieldLength(2)]
        public string LoyaltyResponseCode { get; set; }

        [DataMember]
        [FieldLength(12)]
        public int PointsAwarded { get; set; }

        [DataMember]
        [FieldLength(12)]
        public int PointsConsumed { get; set; }

        [DataMember]
        [FieldLength(12)]
        public int Balance { get; set; }

        [DataMember]
        [FieldLength(12)]
        public int MerchantPoints { get; set; }

        [DataMember]
        [FieldLength(12)]
        public int MasterMerchantPoints { get; set; }

        [DataMember]
        [FieldLength(12)]
        public int AdjustedAmount { get; set; }
    }
}
