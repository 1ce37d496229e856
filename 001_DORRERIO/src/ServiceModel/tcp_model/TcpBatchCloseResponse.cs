/*
 * Describes the JSON reply to a batch close; its DataAnnotations feed the schema built in
 * TcpPayloadValidation. Only currentBatchNo and rc are required; optional fields left null skip
 * the length and pattern checks, but when present must match exactly.
 */
using System.ComponentModel.DataAnnotations;

namespace DORRERIO.ServiceModel.tcp_model
{
    public class TcpBatchCloseResponse
    {
        [Required]
        [StringLength(6, MinimumLength = 6)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string currentBatchNo { get; set; }

        [Required]
        [StringLength(2, MinimumLength = 2)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string rc { get; set; }

        [StringLength(6, MinimumLength = 6)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string authId { get; set; }

        /// <summary>
        /// batchCount is exactly three digits, for example "007"; batchEntries carries no
        /// constraint at all.
        /// </summary>
        [StringLength(3, MinimumLength = 3)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string batchCount { get; set; }

        public string batchEntries { get; set; }

        /// <summary>
        /// Both totals strings must be exactly 60 letters or digits, so any space, sign or decimal
        /// point fails validation.
        /// </summary>
        [StringLength(60, MinimumLength = 60)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string termBatchTotals { get; set; } 

        [StringLength(60, MinimumLength = 60)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string hostBatchTotals { get; set; }
    }
}
