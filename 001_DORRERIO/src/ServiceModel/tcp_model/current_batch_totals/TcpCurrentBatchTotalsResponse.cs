/*
 * Constrains the current batch totals reply to a required six-digit batch number and a required
 * 60-character alphanumeric totals string; its schema is built in TcpPayloadValidation.
 */
using System.ComponentModel.DataAnnotations;

namespace DORRERIO.ServiceModel.tcp_model.current_batch_totals
{
    public class TcpCurrentBatchTotalsResponse
    {
        [Required]
        [StringLength(6, MinimumLength = 6)]
        [RegularExpression(TcpPayloadValidation.regex.numeric)]
        public string currentBatchNo { get; set; }

        [Required]
        [StringLength(60, MinimumLength = 60)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string batchTotals { get; set; }
    }
}
