// Stand-in for the payment terminal that EDPOSSVR drives (a device, not rebuilt here). It answers
// each request with the reply that the service's parsers read, built from the request, from a test
// card, and from the batch of approved transactions it keeps until a batch close.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PaymentTerminal
{
    class Transaction
    {
        public char Type, Original, Scheme;
        public string Rc = "00", Receipt, Stan, AuthId, Rrn, Timestamp, Cashier, Cryptogram, RecurringId;
        public long Amount, Tip, Awarded, Consumed, Balance;
        public int Installments, PostDating, InstPart;
    }

    class Terminal
    {
        const char Refund = '2', Cancel = '4', PreAuth = '6', RecurringSale = 'C';
        const char LoyaltyInquiry = 'I', LoyaltyRedemption = 'R', LoyaltyVoidRedemption = 'V', CardScheme = 'B';
        public const string Version = "STUB0100", Pan = "411111******1111", CardProduct = "VISA",
            Holder = "TEST CARDHOLDER", BankId = "014", Trm = "001", AppId = "A0000000031010", AppName = "VISACREDIT";

        public readonly string MerchantId, TerminalId;
        long Balance;
        int BatchNumber = 1;
        readonly List<Transaction> Batch = new List<Transaction>();
        readonly List<Transaction> redemptions = new List<Transaction>();
        int receipt, stan;

        public Terminal(string merchantId, string terminalId, long balance)
        {
            MerchantId = merchantId;
            TerminalId = terminalId;
            Balance = balance;
        }

        Transaction New(char type, long amount, string cashier, string eid)
        {
            stan++;
            var now = DateTime.Now;
            var t = new Transaction
            {
                Type = type, Amount = amount, Cashier = cashier,
                Receipt = (++receipt).ToString("D6"), Stan = stan.ToString("D6"),
                AuthId = (stan * 7919 % 1000000).ToString("D6"),
                Rrn = now.ToString("yyMMdd") + stan.ToString("D6"), Timestamp = now.ToString("MMddHHmmss"),
                Cryptogram = (amount * 31 + stan).ToString("X16")
            };
            if (eid != null && eid != MerchantId) t.Rc = "03";
            return t;
        }

        /// <summary>
        /// A financial transaction: approved and added to the batch, or refused with its code. A
        /// cancel voids the approved transaction with the given receipt number.
        /// </summary>
        public Transaction Financial(char type, string ecrRef, string receiptNo, long amount, long tip, int installments,
            int postDating, int instPart, string cashier, string authId, string eid)
        {
            var t = New(type, amount, cashier, eid);
            t.Tip = tip;
            t.Installments = installments;
            t.PostDating = postDating;
            t.InstPart = instPart;
            if (authId.Trim('0').Length > 0) t.AuthId = authId;
            if (type == RecurringSale) t.RecurringId = (ecrRef + t.Receipt + t.Rrn).PadLeft(60, '0');
            if (type == Cancel && t.Rc == "00")
            {
                receiptNo = receiptNo.PadLeft(6, '0');
                var original = Batch.FirstOrDefault(x => x.Receipt == receiptNo && x.Type != Cancel
                    && !Batch.Any(v => v.Type == Cancel && v.Receipt == receiptNo));
                if (original == null) t.Rc = "85";
                else
                {
                    t.Receipt = original.Receipt;
                    t.Original = original.Type;
                    t.Amount = original.Amount;
                }
            }
            if (t.Rc == "00") Batch.Add(t);
            return t;
        }

        /// <summary>
        /// An atomic loyalty transaction on the points balance: a redemption consumes its amount, a
        /// void of a redemption gives it back, an inquiry only reports the balance.
        /// </summary>
        public Transaction Loyalty(char scheme, char type, string receiptNo, long amount, string cashier, string eid)
        {
            var t = New(type, amount, cashier, eid);
            t.Scheme = scheme;
            if (t.Rc == "00" && type == LoyaltyRedemption)
            {
                if (amount > Balance) t.Rc = "51";
                else
                {
                    t.Consumed = amount;
                    Balance -= amount;
                    redemptions.Add(t);
                }
            }
            else if (t.Rc == "00" && type == LoyaltyVoidRedemption)
            {
                var original = redemptions.FirstOrDefault(x => x.Receipt == receiptNo.PadLeft(6, '0'));
                if (original == null) t.Rc = "85";
                else
                {
                    t.Awarded = original.Consumed;
                    Balance += original.Consumed;
                    redemptions.Remove(original);
                }
            }
            t.Balance = Balance;
            return t;
        }

        /// <summary>
        /// Count (3 digits) and amount (12 digits) of sales, sales voids, refunds and refund voids.
        /// </summary>
        string Totals()
        {
            Func<Transaction, int> kind = t => t.Type == Cancel ? (t.Original == Refund ? 3 : 1)
                : t.Type == Refund ? 2 : t.Type == PreAuth ? -1 : 0;
            return string.Concat(Enumerable.Range(0, 4).Select(k =>
                Batch.Count(t => kind(t) == k).ToString("D3") + Batch.Where(t => kind(t) == k).Sum(t => t.Amount).ToString("D12")));
        }

        /// <summary>
        /// One batch entry: the 16 '#'-separated fields a batch close lists per transaction.
        /// </summary>
        static string Entry(Transaction t)
        {
            return string.Join("#", t.Receipt, (int)t.Type, t.Amount, t.Tip, t.Installments, t.PostDating, t.InstPart, 0,
                t.Stan, t.AuthId, BankId, t.Timestamp, Pan, CardProduct, Trm, t.Cashier);
        }

        string CloseAuthId
        {
            get { return (BatchNumber * 7919 % 1000000).ToString("D6"); }
        }

        void NewBatch()
        {
            BatchNumber++;
            Batch.Clear();
        }

        /// <summary>
        /// The reply body to a serial request body (what lies between STX and ETX).
        /// </summary>
        public string Reply(string body)
        {
            if (body.Contains("#"))
            {
                var f = body.Split('#');
                switch (f[0] + "#" + f[1])
                {
                    case "0800#92": return MerchantId + "#" + TerminalId + "#" + Version;
                    case "0800#99": return "00";
                    case "0500#00": return BatchNumber.ToString("D6") + "#" + Totals();
                    case "0500#92":
                        var close = new List<string> { BatchNumber.ToString("D6"), "00", CloseAuthId, Batch.Count.ToString("D3") };
                        close.AddRange(Batch.Select(Entry));
                        close.Add(Totals());
                        close.Add(Totals());
                        NewBatch();
                        return string.Join("%%", close);
                }
                return "XX";
            }
            if (body.Length >= 57)
            {
                // ECR ref 10, receipt 6, type 1, amount 12, tip 12, installments 2, post-dating 2,
                // part 1, cashier 4, auth id 6, then the eid when unattended, then the printer flag.
                var t = Financial(body[16], body.Substring(0, 10), body.Substring(10, 6), long.Parse(body.Substring(17, 12)),
                    long.Parse(body.Substring(29, 12)), int.Parse(body.Substring(41, 2)), int.Parse(body.Substring(43, 2)),
                    int.Parse(body.Substring(45, 1)), body.Substring(46, 4), body.Substring(50, 6),
                    body.Length > 57 ? body.Substring(56, body.Length - 57) : null);
                return Tokens(t) + (t.RecurringId != null ? "#" + t.RecurringId : "");
            }
            // Scheme 1, type 1, ECR ref 10, amount 12, receipt 6, cashier 4, printer flag 1, then the
            // eid when unattended.
            var l = Loyalty(body[0], body[1], body.Substring(24, 6), long.Parse(body.Substring(12, 12)), body.Substring(30, 4),
                body.Length > 35 ? body.Substring(35) : null);
            return Tokens(l) + "#" + string.Join("#", "T", l.Scheme, l.Rc, l.Awarded, l.Consumed, l.Balance, 0, 0, l.Consumed);
        }

        /// <summary>
        /// The JSON reply to a JSON request, chosen by its msgType.
        /// </summary>
        public string ReplyJson(string json)
        {
            var request = JObject.Parse(json);
            string eid = (string)request["eid"];
            JObject reply;
            switch ((string)request["msgType"])
            {
                case "LoginRequest":
                    reply = new JObject { ["eid"] = MerchantId, ["termData"] = TerminalId, ["cfgVersion"] = Version };
                    break;
                case "PingRequest":
                    reply = new JObject { ["rc"] = eid == null || eid == MerchantId ? "00" : "XX" };
                    break;
                case "CurrentBatchTotals":
                    reply = new JObject { ["currentBatchNo"] = BatchNumber.ToString("D6"), ["batchTotals"] = Totals() };
                    break;
                case "BatchClose":
                    reply = new JObject
                    {
                        ["currentBatchNo"] = BatchNumber.ToString("D6"), ["rc"] = "00", ["authId"] = CloseAuthId,
                        ["batchCount"] = Batch.Count.ToString("D3"), ["batchEntries"] = string.Join("%%", Batch.Select(Entry)),
                        ["termBatchTotals"] = Totals(), ["hostBatchTotals"] = Totals()
                    };
                    NewBatch();
                    break;
                case "TransactionRequest":
                    char type = ((string)request["txnType"])[0];
                    Func<string, string> text = name => (string)request[name] ?? "0";
                    bool loyalty = type == LoyaltyInquiry || type == LoyaltyRedemption || type == LoyaltyVoidRedemption;
                    var t = loyalty
                        ? Loyalty(CardScheme, type, text("iReceiptNo"), long.Parse(text("llAmount")), text("szCashier"), eid)
                        : Financial(type, text("ecrRefNo"), text("receipt"), long.Parse(text("amount")), long.Parse(text("tipAmount")),
                            int.Parse(text("installments")), int.Parse(text("postdating")), int.Parse(text("instPart")),
                            text("cashier"), text("authId"), eid);
                    reply = new JObject
                    {
                        ["eid"] = MerchantId, ["ecrRefNo"] = text(loyalty ? "iECRRefNo" : "ecrRefNo"),
                        ["txn"] = new JObject
                        {
                            ["receipt"] = t.Receipt, ["txnType"] = type.ToString(), ["rc"] = t.Rc, ["batchNo"] = BatchNumber.ToString("D2"),
                            ["ts"] = t.Timestamp.Substring(4), ["rrno"] = t.Rrn, ["authId"] = t.AuthId, ["bid"] = BankId, ["ota"] = "00000000",
                            ["cardNo"] = Pan, ["cardHolder"] = Holder, ["cardType"] = CardProduct, ["trm"] = Trm
                        },
                        ["emv"] = new JObject { ["aid"] = AppId, ["app"] = AppName, ["tc"] = t.Cryptogram }
                    };
                    if (loyalty)
                        reply["loy"] = new JObject
                        {
                            ["loyScheme"] = t.Scheme.ToString(), ["loyRC"] = t.Rc, ["awardedPoints"] = t.Awarded.ToString(),
                            ["consumedPoints"] = t.Consumed.ToString(), ["balance"] = t.Balance.ToString(), ["merchantPoints"] = "0",
                            ["masterMerchantPoints"] = "0", ["adjustedAmount"] = t.Consumed.ToString()
                        };
                    break;
                default:
                    reply = new JObject { ["rc"] = "XX" };
                    break;
            }
            return reply.ToString(Formatting.None);
        }

        string Tokens(Transaction t)
        {
            return string.Join("#", t.Receipt, t.Type, t.Rc, BatchNumber.ToString("D6"), t.Stan, t.Timestamp, t.Rrn, t.AuthId,
                BankId, 0, Pan, CardProduct, Holder, Trm, "T", AppId, AppName, t.Cryptogram, "T");
        }
    }
}
