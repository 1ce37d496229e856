/*
 * Parses a batch-close response, either from a "%%"-delimited text record or from a JSON payload,
 * into a batch number, response code, auth id, per-transaction details and two batch-total blocks.
 * Both parsers work the same way: they set TransactionsCount first, which sizes
 * transactionDetails, then write each entry into that array by index and fill the two
 * pre-allocated totals slots in place. Either parser returns false on empty input or when any step
 * throws, and fields set before the failure keep their values. The DataMember properties expose
 * the result to data-contract serialization through private setters.
 */
using System;
using System.Runtime.Serialization;
using DORRERIO.ServiceModel.tcp_model;
using Newtonsoft.Json;

namespace DORRERIO.ServiceModel
{
    [DataContract]
    [KnownType(typeof(TransactionInfo))]
    [KnownType(typeof(BatchTotalsInfo))]
    public class BatchCloseData : Response
    {
        /// <summary>
        /// Null until TransactionsCount is set to a positive value or the data contract assigns
        /// TransactionDetails.
        /// </summary>
        private TransactionInfo[] transactionDetails;
        private int transactionsCount = 0;
        /// <summary>
        /// Always two slots. Index 0 takes the first totals block: the second-to-last text token,
        /// or termBatchTotals in JSON. Index 1 takes the second: the last token, or
        /// hostBatchTotals. As struct elements they are updated in place by Parse.
        /// </summary>
        private BatchTotalsInfo[] batchTotalsDetails = new BatchTotalsInfo[2];

        public BatchCloseData()
        {
            Size = 1000000;
        }

        [DataMember]
        [FieldLength(6)]
        public int BatchNumber { get; private set; }

        [DataMember]
        [FieldLength(2)]
        public string ResponseCode { get; private set; }

        [DataMember]
        [FieldLength(6)]
        public string AuthId { get; private set; }

        [DataMember]
        public int TransactionsCount
        {
            get { return transactionsCount; }
            // Setting the count also allocates transactionDetails at that length. It must be set
            // before entries are filled. Zero or less, or an array already of that length (as the
            // data contract sets the details before the count), leaves the old array in place.
            private set
            {
                transactionsCount = value;
                if (value > 0 && transactionDetails?.Length != value) transactionDetails = new TransactionInfo[value];
            }
        }

        [DataMember]
        public TransactionInfo[] TransactionDetails
        {
            get { return transactionDetails; }
            private set { transactionDetails = value; }
        }

        [DataMember]
        public BatchTotalsInfo[] BatchTotalsDetails
        {
            get { return batchTotalsDetails; }
            private set { batchTotalsDetails = value; }
        }

        /// <summary>
        /// Splits the record on the two-character separator "%%". Tokens 0 to 2 are batch number,
        /// response code and auth id, and a record with only those three stops there. Otherwise
        /// token 3 is the transaction count, the last two tokens are the totals blocks, and each
        /// token in between is one transaction. Example: "12%%00%%A1%%2%%T1%%T2%%S1%%S2" has 8
        /// tokens, so the loop runs for x = 0 and 1 over T1 and T2, and S1 and S2 go to the totals.
        /// </summary>
        public override bool TryParse(string record)
        {
            var result = false;
            if (!string.IsNullOrEmpty(record))
            {
                try
                {
                    var values = record.Split(new[] {"%%"}, StringSplitOptions.None);
                    BatchNumber = int.Parse(values[0]);
                    ResponseCode = values[1];
                    AuthId = values[2];
                    if (values.Length > 3)
                    {
                        // The count must be set before the loop, since its setter allocates the
                        // array the loop writes into. If the record holds more entries than the
                        // count declares, the write past the end throws and the method returns
                        // false.
                        TransactionsCount = int.Parse(values[3]);
                        // Length - 6 leaves out the four header tokens and the two trailing totals
                        // tokens.
                        for (var x = 0; x < values.Length - 6; x++)
                        {
                            // Each transaction needs at least 16 '#'-separated fields. Fewer
                            // fields, or a non-numeric value in a numeric field, throws and makes
                            // the method return false.
                            var v = values[x + 4].Split('#'); // %%TXN#TXN#TXN#TXN#TXN%% -> #TXN# -> ,#,#,#,#,
                            transactionDetails[x] = new TransactionInfo
                            {
                                ReceiptNumber = v[0],
                                TransactionType = int.Parse(v[1]),
                                Amount = int.Parse(v[2]),
                                TipAmount = int.Parse(v[3]),
                                Installments = int.Parse(v[4]),
                                PostDating = int.Parse(v[5]),
                                InstPart = int.Parse(v[6]),
                                OTA = int.Parse(v[7]),
                                STANumber = v[8],
                                AuthId = v[9],
                                BankId = v[10],
                                Timestamp = v[11],
                                PANumber = v[12],
                                CardProduct = v[13],
                                TRMCode = v[14],
                                Cashier = v[15]
                            };
                        }
                        // Parse is called directly on the array elements, so the structs stored in
                        // the array change; copying an element to a local first would parse into
                        // the copy only. A totals token shorter than 60 characters throws.
                        batchTotalsDetails[0].Parse(values[values.Length - 2]);
                        batchTotalsDetails[1].Parse(values[values.Length - 1]);
                    }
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
        /// Reads the same data from a JSON TcpBatchCloseResponse. Details and totals are parsed
        /// only when batchCount is a positive number. A missing or non-numeric batchCount leaves
        /// Int32.TryParse's zero, skips both, and the method still returns true. Malformed JSON or
        /// a non-numeric currentBatchNo throws and returns false.
        /// </summary>
        public override bool TryParseJSON(string response_payload_str)
        {
            bool retval = false;
            if (!string.IsNullOrEmpty(response_payload_str))
            {
                try
                {
                    TcpBatchCloseResponse response = JsonConvert.DeserializeObject<TcpBatchCloseResponse>(response_payload_str);
                    BatchNumber = int.Parse(response.currentBatchNo);
                    ResponseCode = response.rc;
                    AuthId = response.authId;
                    int batchCount = 0;
                    Int32.TryParse(response.batchCount, out batchCount);
                    if (batchCount > 0)
                    {
                        TransactionsCount = batchCount;
                        // ToCharArray makes this a split on each single '%' character. With
                        // RemoveEmptyEntries, the empty pieces between and around each "%%" pair
                        // are dropped, so "%%A%%B%%" yields A and B. An entry containing a lone
                        // '%' would be split as well.
                        char[] delimiter = "%%".ToCharArray();
                        string[] entries = response.batchEntries.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                        int count = 0;
                        foreach (string e in entries)
                        {
                            var v = e.Split('#'); // %%TXN#TXN#TXN#TXN#TXN%% -> #TXN# -> ,#,#,#,#,
                            transactionDetails[count] = new TransactionInfo
                            {
                                ReceiptNumber = v[0],
                                TransactionType = int.Parse(v[1]),
                                Amount = int.Parse(v[2]),
                                TipAmount = int.Parse(v[3]),
                                Installments = int.Parse(v[4]),
                                PostDating = int.Parse(v[5]),
                                InstPart = int.Parse(v[6]),
                                OTA = int.Parse(v[7]),
                                STANumber = v[8],
                                AuthId = v[9],
                                BankId = v[10],
                                Timestamp = v[11],
                                PANumber = v[12],
                                CardProduct = v[13],
                                TRMCode = v[14],
                                Cashier = v[15]
                            };
                            // Entries beyond the declared batchCount run past the end of the array
                            // and throw, so the method returns false.
                            count++;
                        }
                        batchTotalsDetails[0].Parse(response.termBatchTotals);
                        batchTotalsDetails[1].Parse(response.hostBatchTotals);
                    }
                    retval = true;
                }
                catch
                {
                    retval = false;
                }
            }
            return retval;
        }
    }
}
