/*
 * Collects the regex patterns used by the response models' annotations, and builds JSON schemas
 * from those models once, when the nested jsonSchema class is first initialized.
 */
using NJsonSchema;
using DORRERIO.ServiceModel.tcp_model.current_batch_totals;

namespace DORRERIO.ServiceModel.tcp_model
{
    class TcpPayloadValidation
    {
        public class regex
        {
            public const string alphanumeric                = @"^[a-zA-Z0-9]*$";
            public const string alphanumericOrAsterisk      = @"^[a-zA-Z0-9*]*$";
            public const string alphanumericOrDash          = @"^[a-zA-Z0-9-]*$";
            public const string alphanumericOrQuestionMark  = @"^[a-zA-Z0-9?]*$";
            /// <summary>
            /// numericOrEmpty accepts any run of digits and whitespace, including an empty string,
            /// while numeric needs at least one digit and nothing else.
            /// </summary>
            public const string numericOrEmpty              = @"^[\d\s]*$";
            public const string numeric                     = @"^\d+$";
        }

        public class jsonSchema
        {
            /// <summary>
            /// FromType reads each model's properties and annotations, so changing an attribute on
            /// a response class changes the schema that payload is checked against.
            /// </summary>
            public static JsonSchema loginResponse              = JsonSchema.FromType<TcpLoginResponse>();
            public static JsonSchema pingResponse               = JsonSchema.FromType<TcpPingResponse>();
            public static JsonSchema batchCloseResponse         = JsonSchema.FromType<TcpBatchCloseResponse>();
            public static JsonSchema currentBatchTotalsResponse = JsonSchema.FromType<TcpCurrentBatchTotalsResponse>();
        }
    }
}
