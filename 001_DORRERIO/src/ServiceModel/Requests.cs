/*
 * Builds the requests sent to a payment terminal. ToString renders each request as a serial frame:
 * STX, the fields, ETX, then a longitudinal redundancy check over everything after STX. ToJSON
 * instead copies the values into a matching Tcp request object and returns its JSON.
 * FinancialRequest checks value ranges in its setters and reads each field's width from its
 * FieldLength attribute through the base helper, and ToString pads each field to that width.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

using DORRERIO.ServiceModel.tcp_model;
using DORRERIO.ServiceModel.Properties;

namespace DORRERIO.ServiceModel
{
    /// <summary>
    /// Abstract Base Request Class
    /// </summary>
    [DataContract]
    [KnownType(typeof(FinancialRequest))]
    [KnownType(typeof(LoyaltyRequest))]
    public abstract class Request
    {
        /// <summary>
        /// Serialize request to JSON
        /// </summary>
        /// <returns></returns>
        public abstract string ToJSON();

        /// <summary>
        /// Not a DataMember, so serialization skips it; it defaults to false, and the Apply methods
        /// of the shown rules only ever set it to false.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Message Type
        /// </summary>
        [DataMember(IsRequired = true, Order = 1)]
        public MessageType MessageType { get; private set; }

        /// <summary>
        /// Each subclass constructor passes its own fixed message type here.
        /// </summary>
        public Request(MessageType messageType)
        {
            MessageType = messageType;
        }

        /// <summary>
        /// Looks the attribute up by property name on the runtime type. A name without a
        /// FieldLength attribute leaves fla null and reading Value throws. The name is plain text,
        /// so renaming a property means changing these strings too.
        /// </summary>
        protected int FieldLength(string attr)
        {
            Type t = GetType();
            FieldLengthAttribute fla = (FieldLengthAttribute)Attribute.GetCustomAttribute(
                element: t.GetProperty(attr),
                attributeType: typeof(FieldLengthAttribute));

            return fla.Value;
        }
    }

    /// <summary>
    /// Diagnostic command request; eid is used only by the JSON form, and the serial frame ignores
    /// it.
    /// </summary>
    public class ServicesRequest : Request
    {
        public ServicesRequest() : base(MessageType.DiagnosticServices) { }
        public DiagnosticsCommand CommandCode { get; set; }
        public string eid { get; set; }

        public override string ToJSON()
        {
            // Login, Ping and ToggleMaintenance each map to their own Tcp request built from eid;
            // any other command falls through to the exception.
            if (CommandCode.Equals(DiagnosticsCommand.Login))
            {
                TcpLoginRequest tlogin = new TcpLoginRequest(this.eid);
                return tlogin.ToJSON();

            } else if (CommandCode.Equals(DiagnosticsCommand.Ping))
            {
                TcpPingRequest tping = new TcpPingRequest(this.eid);
                return tping.ToJSON();

            } else if (CommandCode.Equals(DiagnosticsCommand.ToggleMaintenance))
            {
                TcpToggleMaintenanceRequest ttgMaintenance = new TcpToggleMaintenanceRequest(this.eid);
                return ttgMaintenance.ToJSON();
            }

            throw new Exception("ServicesRequest to JSON failed");
        }
        /// <summary>
        /// Trace: with message type string M and command string C the body is "M#C#000000#F". ETX
        /// is appended, the check character is computed over the body plus ETX, and STX is inserted
        /// at the front last, so it is not part of the check. The printer flag is always F here.
        /// </summary>
        public override string ToString()
        {
            var request = new StringBuilder();

            request.Append(StringValueAttribute.GetStringValue(this.MessageType));
            request.Append("#");

            request.Append(StringValueAttribute.GetStringValue(CommandCode));
            request.Append("#000000#F");

            request.Append((char)ASCIICode.EndOfText);
            request.Append(Utilities.CalculateLongitudinalRedundancyCheck(request.ToString()));
            request.Insert(0, (char)ASCIICode.StartOfText);

            return request.ToString();
        }

    }

    /// <summary>
    /// Batch Request
    /// </summary>
    public class BatchRequest : Request
    {
        /// <summary>
        /// Create new BatchRequest object
        /// </summary>
        public BatchRequest() : base(MessageType.BatchTransaction) { }

        /// <summary>
        /// Batch command
        /// </summary>
        public BatchCommand CommandCode { get; set; }

        /// <summary>
        /// Enable or disable internal printer of the terminal
        /// </summary>
        public bool UseTerminalPrinter { get; set; }


        /// <summary>
        /// toString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Same framing as the diagnostic request, except that the final flag follows
            // UseTerminalPrinter, e.g. "M#C#000000#T" when the printer is enabled.
            var request = new StringBuilder();

            request.Append(StringValueAttribute.GetStringValue(this.MessageType));
            request.Append("#");

            request.Append(StringValueAttribute.GetStringValue(CommandCode));
            request.Append("#000000#");

            request.Append((UseTerminalPrinter) ? "T" : "F");

            request.Append((char)ASCIICode.EndOfText);
            // Computed before the Insert below, so the check covers the body and ETX but not STX.
            request.Append(Utilities.CalculateLongitudinalRedundancyCheck(request.ToString()));
            request.Insert(0, (char)ASCIICode.StartOfText);

            return request.ToString();
        }

        public override string ToJSON()
        {

            // Only CloseBatch and CurrentTotals have JSON forms; other batch commands throw.
            if (CommandCode.Equals(BatchCommand.CloseBatch))
            {
                TcpBatchCloseRequest tclose = new TcpBatchCloseRequest(this.UseTerminalPrinter);
                return tclose.ToJSON();

            } else if (CommandCode.Equals(BatchCommand.CurrentTotals))
            {
                TcpCurrentBatchTotalsRequest tcb = new TcpCurrentBatchTotalsRequest(this.UseTerminalPrinter);
                return tcb.ToJSON();
            }

            throw new Exception("BatchRequest to JSON failed");
        }
    }

    /// <summary>
    /// Financial Transaction Request
    /// </summary>
    [DataContract]
    public class FinancialRequest : Request
    {
        private string ecrRefNo;
        private int installments;
        private int postDating;
        private string receiptNumber;

        private long amount;
        private long tipAmount;
        private string cashier;
        private string authId;

        /// <summary>
        /// Create new FinancialRequest instance
        /// </summary>
        public FinancialRequest() : base(MessageType.FinancialTransaction) { }

        /// <summary>
        /// ECR reference number to identify request
        /// </summary>
        [DataMember]
        [FieldLength(10)]
        public string ECRReferenceNumber
        {
            get { return ecrRefNo; }
            // Null becomes "0"; unlike Cashier, the length is not checked.
            set { ecrRefNo = value ?? "0"; }
        }

        /// <summary>
        /// Receipt number
        /// </summary>
        [DataMember]
        [FieldLength(6)]
        public string ReceiptNumber
        {
            get { return receiptNumber; }

            set
            {
                // The text must parse as an int, or int.Parse throws FormatException or
                // OverflowException, and it must lie in 0..999999 to fit six digits. The original
                // text is stored, e.g. "42" is kept as is and later padded to "000042".
                if (value != null && ((int.Parse(value) < 0) || (int.Parse(value) > 999999)))
                    throw new ArgumentOutOfRangeException("ReceiptNumber");

                receiptNumber = value ?? "0";
            }
        }

        /// <summary>
        /// Transaction type
        /// </summary>
        [DataMember(IsRequired = true, Order = 2)]
        [FieldLength(1)]
        public TransactionType TransactionType { get; set; }

        /// <summary>
        /// Transaction amount
        /// </summary>
        [DataMember]
        [FieldLength(12)]
        public long Amount
        {
            get { return amount; }

            set
            {
                // Zero and negatives are rejected; 999999999999 is the largest twelve-digit value,
                // so a valid amount always fits its field. The field still reads 0 if the setter
                // was never called.
                if ((value < 1) || (value > 999999999999))
                    throw new ArgumentOutOfRangeException("Amount");

                amount = value;
            }
        }

        /// <summary>
        /// Tip amount
        /// </summary>
        [DataMember]
        [FieldLength(12)]
        public long TipAmount
        {
            get { return tipAmount; }

            set
            {
                // Unlike Amount, a zero tip is allowed.
                if ((value < 0) || (value > 999999999999))
                    throw new ArgumentOutOfRangeException("TipAmount");

                tipAmount = value;
            }
        }

        /// <summary>
        /// Number of installments, 0 or leave unset for normal transaction
        /// </summary>
        [DataMember]
        [FieldLength(2)]
        public int Installments
        {
            get { return installments; }

            set
            {
                // The 0..99 range matches the two-digit field.
                if ((value < 0) || (value > 99))
                    throw new ArgumentOutOfRangeException("Installments");

                // An assigned 0 is stored as 1 and sent as "01"; only an Installments that was
                // never assigned stays 0 and is sent as "00".
                installments = (value == 0) ? 1 : value;
            }
        }

        /// <summary>
        /// Days after transaction date for the sales draft to be posted
        /// </summary>
        [DataMember]
        [FieldLength(2)]
        public int PostDating
        {
            get { return postDating; }

            set
            {
                // Same two-digit range as Installments, but 0 is kept as 0.
                if ((value < 0) || (value > 99))
                    throw new ArgumentOutOfRangeException("PostDating");

                postDating = value;
            }
        }

        /// <summary>
        /// A 0 or blank instalment part can accomodate a regular sale or the first installment transaction.  
        /// Only use the installment count for subsequent installment transactions
        /// </summary>
        [DataMember]
        [FieldLength(1)]
        public int InstPart { get; set; }

        /// <summary>
        /// ECR Cashier
        /// </summary>
        [DataMember]
        [FieldLength(4)]
        public string Cashier
        {

            get { return cashier; }

            set
            {
                // The attribute gives 4, so "12345" throws, while "12" is accepted and later
                // padded to "0012".
                if (value != null && value.Length > FieldLength("Cashier"))
                    throw new ArgumentOutOfRangeException("Cashier");

                cashier = value ?? "0";
            }
        }

        /// <summary>
        /// Authorization ID
        /// </summary>
        [DataMember]
        [FieldLength(6)]
        public string AuthId
        {
            get { return authId; }
            // Null becomes "0"; there is no length or content check.
            set { authId = value ?? "0"; }
        }

        /// <summary>
        /// Enable or disable internal printer of the terminal
        /// </summary>
        [DataMember]
        [FieldLength(1)]
        public bool UseTerminalPrinter { get; set; }

        /// <summary>
        /// toString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Fixed-width record: 10+6+1+12+12+2+2+1+4+6+1 = 57 characters between STX and ETX
            // when every value fits its width. PadLeft never truncates, so a longer
            // ECRReferenceNumber, AuthId or InstPart widens the record. A string field never
            // assigned (as when the request is deserialized without it) is sent as the "0" its
            // setter stores for null.
            var request = new StringBuilder();

            request.Append((ECRReferenceNumber ?? "0").PadLeft(FieldLength("ECRReferenceNumber"), '0'));

            request.Append((ReceiptNumber ?? "0").PadLeft(FieldLength("ReceiptNumber"), '0'));

            // The enum's numeric value is written as one character, so every TransactionType value
            // must be a character code.
            request.Append((char)TransactionType);

            // For example, Amount 1500 becomes "000000001500".
            request.Append(Amount.ToString().PadLeft(FieldLength("Amount"), '0'));

            request.Append(TipAmount.ToString().PadLeft(FieldLength("TipAmount"), '0'));

            request.Append(Installments.ToString().PadLeft(FieldLength("Installments"), '0'));

            request.Append(PostDating.ToString().PadLeft(FieldLength("PostDating"), '0'));

            request.Append(InstPart.ToString().PadLeft(FieldLength("InstPart"), '0'));

            request.Append((Cashier ?? "0").PadLeft(FieldLength("Cashier"), '0'));

            request.Append((AuthId ?? "0").PadLeft(FieldLength("AuthId"), '0'));

            // One-character printer flag, T or F, as in the batch request.
            request.Append((UseTerminalPrinter) ? "T" : "F");

            request.Append((char)ASCIICode.EndOfText);
            // The check covers the padded fields plus ETX; STX is prepended afterwards and is
            // excluded.
            request.Append(Utilities.CalculateLongitudinalRedundancyCheck(request.ToString()));
            request.Insert(0, (char)ASCIICode.StartOfText);

            return request.ToString();
        }

        public override string ToJSON()
        {
            // Passes the raw values without padding; TransactionType and the printer flag go as
            // characters, and the other fields keep their types.
            TcpTransactionRequest t = new TcpTransactionRequest(
                this.ECRReferenceNumber,
                this.ReceiptNumber,
                (char)this.TransactionType,
                this.Amount,
                this.TipAmount,
                this.Installments,
                this.PostDating,
                this.InstPart,
                this.Cashier,
                this.AuthId,
                (this.UseTerminalPrinter) ? 'T' : 'F');

            return t.ToJSON();
        }
    }
}
