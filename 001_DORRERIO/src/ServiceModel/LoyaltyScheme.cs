using System.Runtime.Serialization;
using System.ComponentModel;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Lists loyalty schemes as a data contract enum whose underlying values are single character
    /// codes, so a scheme casts to and from a char such as 'S'; Unknown ('?') is marked as the
    /// default.
    /// </summary>
    [DataContract]
    [DefaultValue(Unknown)]
    public enum LoyaltyScheme
    {
        /// <summary>
        /// The '?' code is why the loyalty response regex for loyScheme also admits a question mark
        /// besides letters and digits.
        /// </summary>
        [EnumMember] Unknown = '?',
        [EnumMember] None = '0',
        [EnumMember] EGift = 'P',
        [EnumMember] BP = 'Q',
        [EnumMember] Shell = 'S',
        [EnumMember] AlphaBonus = 'B',
        [EnumMember] EFGEpistrofi = 'E',
        [EnumMember] NewEFG = 'F',
        [EnumMember] ShopWin = 'W',
        [EnumMember] IDiscount = 'D',
        [EnumMember] Attica = 'A',
        [EnumMember] Go4More = 'G',
        [EnumMember] LifeCard = 'I',
        [EnumMember] YellowDay = 'Y',
        [EnumMember] DCC = 'C'
    }
}
