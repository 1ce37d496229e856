using System.Runtime.Serialization;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Data contract enum mapping each message kind to a four-digit type code through StringValue,
    /// for example FinancialTransaction to "0200".
    /// </summary>
    [DataContract]
    public enum MessageType
    {
        [EnumMember]
        [StringValue("0100")]
        AtomicLoyaltyTransaction,

        [EnumMember]
        [StringValue("0200")]
        FinancialTransaction,

        [EnumMember]
        [StringValue("0500")]
        BatchTransaction,

        [EnumMember]
        [StringValue("0800")]
        DiagnosticServices
    }
}
