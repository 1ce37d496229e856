/*
 * Models an atomic loyalty request that travels over WCF as a data contract and is turned into a
 * framed serial message by ToString or a JSON record by ToJSON. The property setters check value
 * ranges and replace null strings with "0". The widths returned by FieldLength drive the zero
 * padding in the frame. TerminalManager validates these requests and sends them either as they are
 * or wrapped with an Eid for unattended terminals.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using DORRERIO.ServiceModel.tcp_model;

namespace DORRERIO.ServiceModel
{
    [DataContract]
    public class LoyaltyRequest : Request
    {
        private string ecrRefNo;
        private long amount;
        private string receiptNumber;
        private string cashier;

        /// <summary>
        /// Fixes the message type, so TerminalManager.DoTransaction routes this request to its
        /// loyalty branch.
        /// </summary>
        public LoyaltyRequest() : base(MessageType.AtomicLoyaltyTransaction)
        {
            
        }

        [DataMember(IsRequired = true, Order = 2), FieldLength(1)]
        public TransactionType TransactionType { get; set; }

        [DataMember(IsRequired = true, Order = 3), FieldLength(1)]
        public LoyaltyScheme LoyaltyScheme { get; set; }

        [DataMember, FieldLength(10)]
        public string ECRReferenceNumber
        {
            get { return ecrRefNo; }
            set { ecrRefNo = value ?? "0"; }
        }

        [DataMember, FieldLength(12)]
        public long Amount
        {
            get { return amount; }
            set
            {
                // The range check runs only if TransactionType already holds a redemption type
                // when Amount is assigned. An amount of 0 therefore passes if it is set before the
                // type.
                if (TransactionType == TransactionType.LoyaltyRedemption || TransactionType == TransactionType.LoyaltyVoidRedemption)
                {
                    // The upper bound, 999999999999, is the largest 12-digit number and so fills
                    // the 12-character Amount field exactly.
                    if (value < 1 || value > 999999999999)
                        throw new ArgumentOutOfRangeException("Amount");
                }

                amount = value;
            }
        }

        [DataMember, FieldLength(6)]
        public string ReceiptNumber
        {
            get { return receiptNumber; }
            set
            {
                // A non-numeric value makes int.Parse throw FormatException rather than this
                // exception; "-5" or "1000000" give the range error, while "42" is stored as
                // given.
                if (value != null && (int.Parse(value) < 0 || int.Parse(value) > 999999))
                    throw new ArgumentOutOfRangeException("ReceiptNumber");

                receiptNumber = value ?? "0";
            }
        }

        [DataMember, FieldLength(4)]
        public string Cashier
        {
            get { return cashier; }
            set
            {
                // Only the length is checked, against the width of 4; PadLeft never truncates, so
                // this check is what keeps the frame at a fixed size.
                if (value != null && value.Length > FieldLength("Cashier"))
                    throw new ArgumentOutOfRangeException("Cashier");

                cashier = value ?? "0";
            }
        }

        [DataMember, FieldLength(1)]
        public bool UseTerminalPrinter { get; set; }

        /// <summary>
        /// Represents the structure of Atomic Loyalty transaction. 
        /// </summary>
        public override string ToString()
        {
            // Frame layout: scheme, type, ECR reference (10), amount (12), receipt (6), cashier
            // (4), print flag and ETX, followed by the check character and with STX in front. That
            // is 38 characters in all; for example, an amount of 1500 becomes "000000001500".
            StringBuilder sb = new StringBuilder();

            // <LoyaltyScheme>
            sb.Append((char)LoyaltyScheme);

            // <TransactionType>
            sb.Append((char)TransactionType);

            // ECRReferenceNumber; a field never assigned (as when the request is deserialized
            // without it) is sent as the "0" its setter stores for null.
            sb.Append((ECRReferenceNumber ?? "0").PadLeft(FieldLength("ECRReferenceNumber"), '0'));

            // Amount
            sb.Append(Amount.ToString().PadLeft(FieldLength("Amount"), '0'));

            // ReceiptNumber
            sb.Append((ReceiptNumber ?? "0").PadLeft(FieldLength("ReceiptNumber"), '0'));

            // Cashier
            sb.Append((Cashier ?? "0").PadLeft(FieldLength("Cashier"), '0'));

            // UseTermPrint
            sb.Append(UseTerminalPrinter ? "T" : "F");
            // Terminator
            sb.Append('\x3');

            // The check character is computed before STX is inserted, so it covers everything from
            // the scheme character through ETX.
            sb.Append(Utilities.CalculateLongitudinalRedundancyCheck(sb.ToString()));

            sb.Insert(0, '\x2');

            return sb.ToString();
        }

        public override string ToJSON()
        {
            // The JSON record takes the raw values without zero padding; ECRReferenceNumber,
            // ReceiptNumber and Cashier can be null here if they were never assigned.
            TcpLoyaltyRequest jsonRecord = new TcpLoyaltyRequest((char)LoyaltyScheme,
                                                                (char)TransactionType,
                                                                ECRReferenceNumber,
                                                                Amount,
                                                                ReceiptNumber,
                                                                Cashier,
                                                                UseTerminalPrinter ? 'T' : 'F');

            return jsonRecord.ToJSON();
        }
    }
}
