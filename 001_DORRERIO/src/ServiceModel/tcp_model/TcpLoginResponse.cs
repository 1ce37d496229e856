/*
 * Constrains the login reply: eid must be exactly 10 letters or digits and cfgVersion exactly 8,
 * while termData is required but unchecked in length and content.
 */
using System.ComponentModel.DataAnnotations;

namespace DORRERIO.ServiceModel.tcp_model
{
    public class TcpLoginResponse
    {
        [Required]
        [StringLength(10, MinimumLength = 10)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string eid { get; set; }

        [Required]
        public string termData { get; set; }

        [Required]
        [StringLength(8, MinimumLength = 8)]
        [RegularExpression(TcpPayloadValidation.regex.alphanumeric)]
        public string cfgVersion { get; set; }
    }
}
