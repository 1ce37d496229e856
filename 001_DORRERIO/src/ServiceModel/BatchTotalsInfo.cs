/*
 * Holds one block of batch totals: four count and amount pairs for sales, voided sales, refunds
 * and voided refunds, read from a fixed-width string by Parse.
 */
using System.Runtime.Serialization;

namespace DORRERIO.ServiceModel
{
    [DataContract]
    public struct BatchTotalsInfo
    {
        [DataMember]
        public int SalesCount;
        [DataMember]
        public long SalesAmount;
        [DataMember]
        public int SalesVoidCount;
        [DataMember]
        public long SalesVoidAmount;
        [DataMember]
        public int RefundsCount;
        [DataMember]
        public long RefundsAmount;
        [DataMember]
        public int RefundsVoidCount;
        [DataMember]
        public long RefundsVoidAmount;

        /// <summary>
        /// Reads four pairs of a 3-character count and a 12-character amount at offsets 0, 3, 15,
        /// 18, 30, 33, 45 and 48, so the field needs at least 60 characters. A shorter or null
        /// field, or a non-numeric slice, throws here; catching it is left to the caller.
        /// </summary>
        public void Parse(string field)
        {
            var offset = 0;
            SalesCount = int.Parse(field.Substring(offset, 3));
            offset += 3;
            SalesAmount = long.Parse(field.Substring(offset, 12));
            offset += 12;
            SalesVoidCount = int.Parse(field.Substring(offset, 3));
            offset += 3;
            SalesVoidAmount = long.Parse(field.Substring(offset, 12));
            offset += 12;
            RefundsCount = int.Parse(field.Substring(offset, 3));
            offset += 3;
            RefundsAmount = long.Parse(field.Substring(offset, 12));
            offset += 12;
            RefundsVoidCount = int.Parse(field.Substring(offset, 3));
            offset += 3;
            RefundsVoidAmount = long.Parse(field.Substring(offset, 12));
        }
    }
}
