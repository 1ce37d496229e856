/*
 * Holds the two-character response codes as string constants. Most are digits, but the Z, C and XX
 * codes contain letters, so they pass the alphanumeric rc checks in the tcp response models and
 * would fail a numeric one.
 */
namespace DORRERIO.ServiceModel
{
    static class ResponseErrorCode
    {
        public const string RC_OK = "00";
        public const string RC_CALL_CENTER = "01";
        public const string RC_REPORT = "02";
        public const string RC_INVALID_MID = "03";
        public const string RC_KEEP_CARD_04 = "04";
        public const string RC_NOT_APPROVED_05 = "05";
        public const string RC_REPEAT_TXN = "19";
        public const string RC_BATCH_MISMATCH = "77";
        public const string RC_CVV2_ERROR = "79";
        public const string RC_INVALID_BATCHNO = "80";
        public const string RC_NO_CLOSED_SOC_SLOTS = "82";
        public const string RC_NO_SUSP_SOC_SLOTS = "83";
        public const string RC_INVALID_RECEIPT_NO = "85";
        public const string RC_INVALID_TID = "89";
        public const string RC_TEMPORARILY_UNAVAILABLE = "91";
        public const string RC_BATCH_UPLOAD = "95";
        public const string RC_WRONG_CRYPTO = "97";
        /// <summary>
        /// Letter-bearing codes share the same two-character space as the numeric ones, so codes
        /// must be compared as exact strings; parsing them as numbers fails for values like "Z7".
        /// </summary>
        public const string RC_ICC_REJECTED_ARPC = "Z7";
        public const string RC_BATCH_EMPTY = "Z9";
        public const string RC_CARD_NOT_ENTERED = "C1";
        public const string RC_CARD_DECLINED = "C2";
        public const string RC_TXN_ABORTED = "C3";
        /// <summary>
        /// Z1, Z2, Z3 and ZE separate host connect failure, connect timeout, reply timeout and
        /// general communication failure, so each can be handled on its own.
        /// </summary>
        public const string RC_HOST_CONNECT_FAILED = "Z1";
        public const string RC_HOST_CONNECT_TIMEOUT = "Z2";
        public const string RC_HOST_REPLY_TIMEOUT = "Z3";
        public const string RC_HOST_COMM_FAILED = "ZE";
        public const string RC_GENERIC_ERROR = "XX";
    }
}
