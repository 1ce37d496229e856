/*
 * Parses the response to a financial or atomic loyalty transaction into read-only properties, from
 * either a '#'-delimited text record or a JSON payload. The request message type given to the
 * constructor, together with the token count, decides whether TryParse reads the loyalty block.
 * Both parsers end with the same rule, which sets response code "Z7" for an EMV response that
 * failed and has no ICC validation. CloneToWireFormat then copies the property values by name, as
 * left by whichever parse ran last.
 */
using System;
using DORRERIO.ServiceModel.tcp_model;
using Newtonsoft.Json;
using NJsonSchema;

namespace DORRERIO.ServiceModel
{
    public class LocalTransactionData : Response
    {
        /// <summary>
        /// Set once by the constructor and read by TryParse to decide whether tokens from index 19
        /// on hold loyalty data.
        /// </summary>
        private MessageType messageType;
        private TransactionType transactionType;
        private LoyaltyScheme loyaltyScheme;
        /// <summary>
        /// Number of '#' tokens in a record without recurring or loyalty data, at indexes 0 to 18.
        /// </summary>
        private static readonly int _pureFinancialTokens = 19;

        /// <summary>
        /// Accepts only FinancialTransaction or AtomicLoyaltyTransaction. Any other type sets
        /// IsError and then throws, so no instance is returned for it.
        /// </summary>
        public LocalTransactionData(MessageType requestMessageType)
        {
            Size = 500;
            if (requestMessageType == MessageType.FinancialTransaction || requestMessageType == MessageType.AtomicLoyaltyTransaction) messageType = requestMessageType;
            else
            {
                IsError = true;
                throw new ArgumentOutOfRangeException("messageType");
            }
        }

        [FieldLength(6)]
        public string ReceiptNumber { get; private set; }

        [FieldLength(1)]
        public TransactionType TransactionType
        {
            get { return transactionType; }
            set { transactionType = value; }
        }

        [FieldLength(2)]
        public string ResponseCode { get; private set; }

        [FieldLength(6)]
        public int BatchNumber { get; private set; }

        [FieldLength(6)]
        public string STANumber { get; private set; }

        [FieldLength(10)]
        public string Timestamp { get; private set; }

        [FieldLength(12)]
        public string RRNumber { get; private set; }

        [FieldLength(6)]
        public string AuthId { get; private set; }

        [FieldLength(3)]
        public string BankId { get; private set; }

        [FieldLength(1)]
        public int OnTopAmount { get; private set; }

        [FieldLength(19)]
        public string PANumber { get; private set; }

        [FieldLength(16)]
        public string CardProduct { get; private set; }

        [FieldLength(28)]
        public string CardHolder { get; private set; }

        [FieldLength(3)]
        public string TRMCode { get; private set; }

        [FieldLength(1)]
        public bool HasEMVInfo { get; private set; }
        [FieldLength(32)]
        public string AppId { get; private set; }

        [FieldLength(16)]
        public string AppName { get; private set; }

        [FieldLength(21)]
        public string Cryptogram { get; private set; }

        [FieldLength(1)]
        public bool IsICCValidated { get; private set; }

        [FieldLength(60)]
        public string RecurringId { get; private set; }

        [FieldLength(1)]
        public bool HasLoyaltyInfo { get; private set; }

        [FieldLength(1)]
        public LoyaltyScheme LoyaltyScheme {
            get { return loyaltyScheme; }
            private set { loyaltyScheme = value; }
        }

        [FieldLength(2)]
        public string LoyaltyResponseCode { get; private set; }

        [FieldLength(12)]
        public int PointsAwarded { get; private set; }

        [FieldLength(12)]
        public int PointsConsumed { get; private set; }

        [FieldLength(12)]
        public int Balance { get; private set; }

        [FieldLength(12)]
        public int MerchantPoints { get; private set; }

        [FieldLength(12)]
        public int MasterMerchantPoints { get; private set; }

        [FieldLength(12)]
        public int AdjustedAmount { get; private set; }

        public override bool TryParse(string record)
        {
            var result = false;
            if (!string.IsNullOrEmpty(record))
            {
                // Receipt # - Transaction Type - Response Code - Batch # - STAN # - Timestamp - RRN# - AuthID - BankId - OnTopAmount - PANumber - CardProduct - CardHolderName - TRMCode - HasEMV - AppId - AppName - Cryptogram - EMV Automated Masked Verification - Recurring Id
                // - HasLoyaltyInfo - LoyaltyScheme - LoyaltyResponseCode - PointsAwarded - PointsConsumed - Balance - MerchantPoints - MasterMerchantPoints - AdjustedAmount
                try
                {
                    // A plain financial record has 19 tokens. A recurring sale adds one
                    // RecurringId token, making 20, and a loyalty record adds nine tokens from
                    // index 19, making 28. Too few tokens for the branch taken throws, and the
                    // method returns false.
                    var values = record.Split('#');
                    ReceiptNumber = values[0];

                    // Transaction Type
                    TransactionType = (TransactionType) System.Text.Encoding.ASCII.GetBytes(values[1])[0];

                    ResponseCode = values[2];

                    // Batch Number
                    BatchNumber = int.Parse(values[3]);

                    STANumber = values[4];

                    Timestamp = values[5];

                    RRNumber = values[6];

                    AuthId = values[7];

                    BankId = values[8];

                    OnTopAmount = int.Parse(values[9]);

                    PANumber = values[10];

                    CardProduct = values[11];

                    CardHolder = values[12];

                    TRMCode = values[13];

                    // Only an exact "T" counts as true; anything else, including a lowercase "t",
                    // is false.
                    HasEMVInfo = values[14] == "T" ? true : false;

                    AppId = values[15];

                    AppName = values[16];

                    Cryptogram = values[17];

                    // When token 18 is the last one, only its first character is kept, so trailing
                    // characters after the flag do not stop it matching "T". An empty last token
                    // throws.
                    if (values.Length == _pureFinancialTokens)
                        values[18] = values[18].Substring(0, 1);

                    IsICCValidated = values[18] == "T" ? true : false;

                    // A recurring sale with exactly 20 tokens takes its RecurringId and skips the
                    // loyalty block; that token must be at least 60 characters long or Substring
                    // throws. Other records read loyalty tokens 19 to 27 when the request was an
                    // atomic loyalty transaction, or a financial one with more than 19 tokens.
                    if (TransactionType == TransactionType.RecurringSale &&
                        values.Length == _pureFinancialTokens + 1)
                        RecurringId = values[19].Substring(0, 60);
                    else if ((messageType == MessageType.AtomicLoyaltyTransaction) || (messageType == MessageType.FinancialTransaction && values.Length > _pureFinancialTokens))
                    {

                        HasLoyaltyInfo = (values[19] == "T") ? true : false;

                        // Uses the same character-code conversion as the transaction type.
                        LoyaltyScheme = (LoyaltyScheme) System.Text.Encoding.ASCII.GetBytes(values[20])[0];

                        LoyaltyResponseCode = values[21];
                        PointsAwarded = int.Parse(values[22]);
                        PointsConsumed = int.Parse(values[23]);
                        Balance = int.Parse(values[24]);
                        MerchantPoints = int.Parse(values[25]);
                        MasterMerchantPoints = int.Parse(values[26]);
                        AdjustedAmount = int.Parse(values[27]);
                    }
                    // This runs after all fields are set. When EMV data is present, ICC validation
                    // is false and the response is not "00", the code is replaced by "Z7".
                    if (!IsICCValidated && HasEMVInfo && !ResponseCode.Equals("00")) ResponseCode = "Z7";
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses reflection to copy each public property of the runtime type to the same-named
        /// property on a new TransactionData. Members with no same-named property there, such as
        /// Size, are not copied. The private messageType field is not a property, so it is never
        /// copied.
        /// </summary>
        public TransactionData CloneToWireFormat()
        {
            var wireFormatPopulated = new TransactionData();
            foreach (var prop in GetType().GetProperties())
            {
                var val = prop.GetValue(this, null);
                var counterpart = wireFormatPopulated.GetType().GetProperty(prop.Name);
                if (counterpart != null)
                    counterpart.SetValue(wireFormatPopulated, val, null);
            }

            return wireFormatPopulated;
        }
        /// <summary>
        /// Fills the same properties from a JSON TcpTransactionResponse whose txn, emv and loy
        /// parts are each optional. Unlike TryParse it has no try block, so malformed JSON or a
        /// non-numeric number field throws to the caller instead of returning false.
        /// </summary>
        public override bool TryParseJSON(string response_payload_str)
        {
            var retval = false;
            if (!string.IsNullOrEmpty(response_payload_str))
            {
                // Receipt # - Transaction Type - Response Code - Batch # - STAN # - Timestamp - RRN# - AuthID - BankId - OnTopAmount - PANumber - CardProduct - CardHolderName - TRMCode - HasEMV - AppId - AppName - Cryptogram - EMV Automated Masked Verification - Recurring Id
                // - HasLoyaltyInfo - LoyaltyScheme - LoyaltyResponseCode - PointsAwarded - PointsConsumed - Balance - MerchantPoints - MasterMerchantPoints - AdjustedAmount

                TcpTransactionResponse transactionResponse =
                    JsonConvert.DeserializeObject<TcpTransactionResponse>(response_payload_str);
                // Without a txn part, the receipt, response code and card fields keep their
                // previous values. STANumber and TransactionType are never read from JSON.
                if (transactionResponse.txn != null)
                {
                    ReceiptNumber = transactionResponse.txn.receipt;
                    ResponseCode = transactionResponse.txn.rc;
                    BatchNumber = int.Parse(transactionResponse.txn.batchNo);
                    Timestamp = transactionResponse.txn.ts;
                    RRNumber = transactionResponse.txn.rrno;
                    AuthId = transactionResponse.txn.authId;
                    BankId = transactionResponse.txn.bid;
                    OnTopAmount = int.Parse(transactionResponse.txn.ota);
                    PANumber = transactionResponse.txn.cardNo;
                    CardProduct = transactionResponse.txn.cardType;
                    CardHolder = transactionResponse.txn.cardHolder;
                    TRMCode = transactionResponse.txn.trm;
                }
                // IsICCValidated is never set from JSON, so it keeps its earlier value, false on a
                // fresh instance. In that case the Z7 rule applies to every EMV response whose
                // code is not "00".
                HasEMVInfo = transactionResponse.emv != null;
                if (HasEMVInfo)
                {
                    AppId = transactionResponse.emv.aid;
                    AppName = transactionResponse.emv.app;
                    Cryptogram = transactionResponse.emv.tc;
                }

                HasLoyaltyInfo = (transactionResponse.loy != null);
                if (HasLoyaltyInfo)
                {
                    LoyaltyScheme = (LoyaltyScheme)transactionResponse.loy.loyScheme;
                    LoyaltyResponseCode = transactionResponse.loy.loyRC;
                    PointsAwarded = int.Parse(transactionResponse.loy.awardedPoints);
                    PointsConsumed = int.Parse(transactionResponse.loy.consumedPoints);
                    Balance = int.Parse(transactionResponse.loy.balance);
                    MerchantPoints = int.Parse(transactionResponse.loy.merchantPoints);
                    MasterMerchantPoints = int.Parse(transactionResponse.loy.masterMerchantPoints);
                    AdjustedAmount = int.Parse(transactionResponse.loy.adjustedAmount);
                }
                if (!IsICCValidated && HasEMVInfo && !ResponseCode.Equals("00")) ResponseCode = "Z7";
                retval = true;
            }

            return retval;
        }
    }
}
