/*
 * Reads three kinds of text responses into Response subclasses: a two-character VAS response code,
 * a terminal's merchant, terminal and version identifiers, and a batch number with its batch
 * totals. Each class can read a plain record through TryParse or a JSON payload through
 * TryParseJSON. The JSON forms are deserialized with Newtonsoft.Json into tcp_model types and then
 * mapped onto the same properties. Field widths come from FieldLength attributes on the
 * properties. Parse problems are caught and reported as a false result.
 */
using System;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using DORRERIO.ServiceModel.tcp_model;

namespace DORRERIO.ServiceModel
{
    public class GenericVASData : Response
    {
        public GenericVASData()
        {
            Size = 5;
        }
        [FieldLength(2)]
        public String ResponseCode { get; private set; }

        /// <summary>
        /// Accepts only a record whose length matches the FieldLength on ResponseCode (2) and that
        /// is exactly "00" or "XX". For example, "00" returns true and stores "00", while "000" or
        /// "01" returns false and leaves ResponseCode as it was.
        /// </summary>
        public override bool TryParse(string record)
        {
            if (!String.IsNullOrEmpty(record))
            {
                var responseCodeAttribute = (FieldLengthAttribute)
                                            Attribute.GetCustomAttribute(
                                                typeof(GenericVASData).GetProperty("ResponseCode"),
                                                typeof(FieldLengthAttribute));
                if (record.Length == responseCodeAttribute.Value && (record == "00" || record == "XX"))
                {
                    ResponseCode = record;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null payload or a null rc throws inside the try block, and the catch turns that into
        /// false. An rc other than "00" or "XX" also returns false without changing ResponseCode.
        /// </summary>
        public override bool TryParseJSON(string response_payload_str)
        {
            bool result = false;

            try
            {
                if (!String.IsNullOrEmpty(response_payload_str))
                {
                    TcpPingResponse payload = JsonConvert.DeserializeObject<TcpPingResponse>(response_payload_str);
                    if (payload.rc.Equals("00") || payload.rc.Equals("XX"))
                    {
                        ResponseCode = payload.rc;
                        return true;
                    }
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// "XX" is accepted by both parsers, but only "00" counts as OK here, and only when IsError
        /// is not set.
        /// </summary>
        public bool IsOK()
        {
            return !IsError && ResponseCode == "00";
        }
    }

    [DataContract]
    public class PosStaticData : Response
    {
        private String merchantId;
        private String terminalId;
        private String terminalVersion;

        [DataMember]
        [FieldLength(10)]
        public String MerchantId
        {
            get
            {
                return merchantId;
            }
            set
            {
                // A null value throws NullReferenceException here rather than
                // ArgumentOutOfRangeException. The same holds for the other two setters.
                if (value.Length > FieldLength("MerchantId"))
                    throw new ArgumentOutOfRangeException("MerchantId");
                merchantId = value;
            }
        }

        [DataMember]
        [FieldLength(8)]
        public String TerminalId
        {
            get
            {
                return terminalId;
            }
            set
            {
                if (value.Length > FieldLength("TerminalId"))
                    throw new ArgumentOutOfRangeException("TerminalId");
                terminalId = value;
            }
        }

        [DataMember]
        [FieldLength(8)]
        public String TerminalVersion
        {
            get
            {
                return terminalVersion;
            }
            private set
            {
                if (value.Length > FieldLength("TerminalVersion"))
                    throw new ArgumentOutOfRangeException("TerminalVersion");
                terminalVersion = value;
            }
        }

        /// <summary>
        /// The record needs at least three '#'-separated tokens, and any tokens after the third are
        /// ignored. Assignments run in order, so if TerminalId is too long, MerchantId keeps its
        /// new value even though the method returns false.
        /// </summary>
        public override bool TryParse(string record)
        {
            bool isOk = false;

            if (!String.IsNullOrEmpty(record))
            {
                string[] tokens = record.Split('#');
                if (tokens.Length > 2)
                {
                    try
                    {
                        MerchantId = tokens[0];
                        TerminalId = tokens[1];
                        TerminalVersion = tokens[2];
                        isOk = true;
                    }
                    catch
                    {
                        isOk = false;
                    }
                }
            }

            return isOk;
        }

        /// <summary>
        /// Maps eid, termData and cfgVersion from the login payload. An over-long or null value
        /// throws in its setter and makes the result false, but any properties assigned before it
        /// stay set.
        /// </summary>
        public override bool TryParseJSON(string response_payload_str)
        {
            bool result = false;

            try
            {
                if (!String.IsNullOrEmpty(response_payload_str))
                {
                    TcpLoginResponse payload = JsonConvert.DeserializeObject<TcpLoginResponse>(response_payload_str);
                    MerchantId = payload.eid;
                    TerminalId = payload.termData;
                    TerminalVersion = payload.cfgVersion;
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            return result;
        }
    }

    [DataContract]
    [KnownType(typeof(BatchTotalsInfo))]
    public class BatchTotalsData : Response
    {
        private BatchTotalsInfo batchTotals;

        public BatchTotalsData()
        {
            Size = 70;
        }

        [DataMember]
        [FieldLength(6)]
        public int BatchNumber { get; set; }

        [DataMember]
        public BatchTotalsInfo BatchTotals
        {
            get
            {
                return batchTotals;
            }
            private set
            {
                batchTotals = value;
            }
        }

        /// <summary>
        /// Expects "&lt;batch number&gt;#&lt;totals&gt;". Only the first FieldLength("BatchNumber")
        /// characters of the first token are parsed: "000123xyz#..." gives BatchNumber 123. A first
        /// token shorter than six characters makes Substring throw, so the method returns false.
        /// </summary>
        public override bool TryParse(string record)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(record))
            {
                string[] tokens = record.Split('#');
                if (tokens.Length > 1)
                {
                    try
                    {
                        BatchNumber = Int32.Parse(tokens[0].Substring(0, FieldLength("BatchNumber")));

                        // BatchNumber is already assigned by this point, so it stays set even if
                        // parsing the totals fails.
                        batchTotals.Parse(tokens[1]);
                        result = true;
                    }
                    catch
                    {
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the text form, the whole currentBatchNo string must be a valid Int32, because it
        /// is not cut to the field length first.
        /// </summary>
        public override bool TryParseJSON(string response_payload_str)
        {
            bool result = false;

            if (!String.IsNullOrEmpty(response_payload_str))
            {
                try
                {
                    var payload = JsonConvert.DeserializeObject<DORRERIO.ServiceModel.tcp_model.current_batch_totals.TcpCurrentBatchTotalsResponse>(response_payload_str);
                    BatchNumber = Int32.Parse(payload.currentBatchNo);

                    batchTotals.Parse(payload.batchTotals);
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
