/*
 * Defines the transaction kinds as a serializable data contract with fixed integer values, marking
 * Sale as the default for tools; an unassigned variable still holds 0, which matches no member.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Transaction Code
    /// </summary>
    [DataContractAttribute]
    [DefaultValueAttribute(TransactionType.Sale)]
    public enum TransactionType
    {
        [EnumMember]
        Sale = 49,
        [EnumMember]
        Refund = 50,
        [EnumMember]
        Cancel = 52,
        [EnumMember]
        PreAuth = 54,
        [EnumMember]
        PostAuth = 55,
        [EnumMember]
        OfflineSale = 56,
        [EnumMember]
        AdjustSale = 65,
        [EnumMember]
        LoyaltyInquiry = 73,
        [EnumMember]
        LoyaltyRedemption = 82,
        [EnumMember]
        LoyaltyVoidRedemption = 86,
        /// <summary>
        /// Values are not in ascending order here, so code must not assume member order follows
        /// numeric value.
        /// </summary>
        [EnumMember]
        RecurringSale = 67,
    };
}
