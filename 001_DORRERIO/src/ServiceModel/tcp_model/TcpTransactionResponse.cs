/*
 * Models the JSON reply to a transaction as an envelope holding eid and ECR reference plus
 * optional txn, emv and loy sections, each annotated with DataAnnotations rules. Required marks
 * mandatory keys, StringLength with equal minimum and maximum fixes an exact width, and the regex
 * attributes restrict characters. Null optional values skip the length and pattern checks.
 */
using System.ComponentModel.DataAnnotations;

namespace DORRERIO.ServiceModel.tcp_model
{
    // Represents as a TCP Transaction Response SDK Message
    public class TcpTransactionResponse
    {
        [Required]
        [StringLength(10, MinimumLength = 10)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string eid {get; set;}
        /// <summary>
        /// AllowEmptyStrings lets an empty ecrRefNo pass Required, and numericOrEmpty accepts it
        /// too, so a reply without a reference still validates.
        /// </summary>
        [Required(AllowEmptyStrings =true)]
        [RegularExpression(TcpPayloadValidation.regex.numericOrEmpty)]
        public string ecrRefNo { get; set; }
        /// <summary>
        /// None of the three sections is marked Required, so any of them may be absent.
        /// </summary>
        public TcpTransactionResponseTXNData txn { get; set; }
        public TcpTransactionResponseEMVData emv { get; set; }
        public TcpTransactionResponseLOYData loy { get; set; }
    }

    // Represents as a TCP Transaction Response TXN Data SDK Message
    public class TcpTransactionResponseTXNData
    {
        /// <summary>
        /// receipt has no length limit, and because the alphanumeric pattern uses * it also matches
        /// an empty string.
        /// </summary>
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string receipt { get; set; }

        [StringLength(1, MinimumLength = 1)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string txnType { get; set; }

        /// <summary>
        /// rc is the only required member of the txn block; it is checked as alphanumeric because
        /// codes such as "Z3" or "C1" contain letters.
        /// </summary>
        [Required]
        [StringLength(2, MinimumLength = 2)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string rc { get; set; }

        [StringLength(2, MinimumLength = 2)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string batchNo { get; set; }

        /// <summary>
        /// ts must be exactly six digits, so a five-digit value such as "93015" fails.
        /// </summary>
        [StringLength(6, MinimumLength = 6)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string ts { get; set; }

        [StringLength(12, MinimumLength = 12)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string rrno { get; set; }

        [StringLength(6, MinimumLength = 6)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string authId { get; set; }

        [StringLength(3, MinimumLength = 3)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string bid { get; set; }

        [StringLength(8, MinimumLength = 8)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string ota { get; set; }

        /// <summary>
        /// cardNo admits asterisks, so a masked value like "123456******7890" passes as long as it
        /// has exactly 16 characters.
        /// </summary>
        [StringLength(16, MinimumLength = 16)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumericOrAsterisk)]
        public string cardNo { get; set; }

        public string cardHolder { get; set; }

        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string cardType { get; set; }
        /// <summary>
        /// trm has a fixed length of 3 but no restriction on its characters.
        /// </summary>
        [StringLength(3, MinimumLength = 3)]
        public string trm { get; set; }
    }

    // Represents as a TCP Transaction Response EMV Data SDK Message
    public class TcpTransactionResponseEMVData
    {
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string aid { get; set; }

        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string app { get; set; }

        /// <summary>
        /// tc is unconstrained, unlike aid and app, which must be letters or digits.
        /// </summary>
        public string tc { get; set; }
    }

    // Represents as a TCP Transaction Response LOY Data SDK Message
    public class TcpTransactionResponseLOYData
    {
        [Required]
        [StringLength(1, MinimumLength = 1)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumericOrQuestionMark)]
        public char loyScheme { get; set; }
        [Required]
        [StringLength(2, MinimumLength = 2)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string loyRC { get; set; }
        /// <summary>
        /// Points and amounts are numeric strings needing at least one digit; "0" passes, but an
        /// empty string, a sign or a decimal point fails.
        /// </summary>
        [Required]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string awardedPoints { get; set; }
        [Required]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string consumedPoints { get; set; }
        [Required]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string balance { get; set; }
        /// <summary>
        /// promoCode is the only member of the loyalty block without any annotation.
        /// </summary>
        public string promoCode { get; set; }
        [Required]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string merchantPoints { get; set; }
        [Required]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string masterMerchantPoints { get; set; }
        [Required]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string adjustedAmount { get; set; }
    }
}
