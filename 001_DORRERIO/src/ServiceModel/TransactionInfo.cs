/*
 * Data contract struct carrying one transaction's details across the service boundary, listed as a
 * known type for the batch close result. Counts and amounts are int fields, while receipt, STA,
 * auth and bank ids, timestamp, card number and terminal code stay strings so leading zeros and
 * letters survive. Being a struct, it is copied on assignment.
 */
using System.Runtime.Serialization;

namespace DORRERIO.ServiceModel
{
    [DataContract]
    public struct TransactionInfo
    {
        [DataMember]
        public string ReceiptNumber;

        [DataMember]
        public int TransactionType;

        [DataMember]
        public int Amount;

        [DataMember]
        public int TipAmount;

        [DataMember]
        public int Installments;

        [DataMember]
        public int PostDating;

        [DataMember]
        public int InstPart;

        [DataMember]
        public int OTA;

        [DataMember]
        public string STANumber;

        [DataMember]
        public string AuthId;

        [DataMember]
        public string BankId;

        [DataMember]
        public string Timestamp;

        [DataMember]
        public string PANumber;

        [DataMember]
        public string CardProduct;

        [DataMember]
        public string TRMCode;

        [DataMember]
        public string Cashier;
    }
}
