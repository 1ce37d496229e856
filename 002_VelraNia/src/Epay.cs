/*
 * Drives a card terminal through the native SerialInterface library and turns its answer into a
 * JSON string. DoEpayTransaction parses a '#'-separated command and builds a space-separated
 * argument string for EpayTransaction. EpayTransaction fills the request structure, calls
 * eftPOS_Request, and has WriteRespToTxt save eleven "key:value" lines to a temp file named after
 * a random reference number. DoEpayTransaction then reads that file back by line position, sets
 * the success flag from the response code, adds a GetError message on failure, and deletes the
 * file. The temp file is the only channel between the two steps, so the file name and line order
 * written must match what is read.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace VelraNia
{
    public class Epay
    {
        /// <summary>
        /// Request passed by reference to eftPOS_Request. String fields have no MarshalAs, so they
        /// go across as pointers to native strings rather than as inline buffers like the reply
        /// fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct REQUESTSTRUCTURE
        {
            public string ExternalReferenceNumber;		// Argument from POS
            public string TransactionType;			// Argument from POS
            public string OriginalTransactionAmount;	// Argument from POS
            public string TipAmount;			// Argument from POS
            public string Installments; 			// Argument from POS
            /// <summary>
            /// EpayTransaction never sets ComPort, BaudRate, TimerA or TimerC, so they reach the
            /// native call as null or 0.
            /// </summary>
            public string ComPort;				// No more used
            public int BaudRate;			// No more used
            public int TimerA;     			// No more used - Auto time from Eurobank configadm
            public int TimerC;
            public string SchemeType;			// Argument from POS
            public string PrintReceipt;         // Print or not the Receipt "Y" or "N"
            public string AskForCard; 			// Argument from POS
        };

        /// <summary>
        /// Width of every inline reply field. Changing it changes the native layout of
        /// REPLYSTRUCTURE.
        /// </summary>
        private const int MAXSIZE = 256;

        /// <summary>
        /// Reply filled in by the native call. With Pack = 1, 35 inline ANSI fields of 256 bytes
        /// each make 8960 bytes, so field order and size must match the native layout exactly.
        /// Inserting, removing or reordering a field shifts every later field. Each ByValTStr
        /// buffer holds at most 255 characters plus the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct REPLYSTRUCTURE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string ExternalReferenceNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string TransactionType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string ResponseCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string HostBasedResponseCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string BatchNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string TransactionID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string TimeStamp;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string AuthorizationID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string AcquiringBankID;      // From 2014-07-28. Now this has DIASMID
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string AcquiringBankName;    // e.g. NATIONALBANK
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string PAN;			// Masked PAN
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string ExpiryDate;    // MMYY
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string CardName;      // e.g. “VISA”or “MCARD”
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string AID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string ISOType;      // Prelive,P=Prod or ‘ ‘=unknown
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string CardholderName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string Signature;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string Installments; 			// '0000'
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string CitibankRedeemRefNum; 	// Non Citibank Loyalty        	 
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string CitibankRedeemPoints; 	// Non Citibank Loyalty         
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGCurrentTrnPoints;		        	// EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGBalanceSign;		        	// EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGBalanceAmount;	        	// EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGResponseDesc;		        	// EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGDate;		        	// EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGMerchContAmount;	        	// EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EFGBankContAmount;         // EFG Bonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string BonusXlsId;                // BACAlphaBonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string BonusModamount;            // BACAlphaBonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string BonusRedPoints;            // BACAlphaBonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string SourceTID;                 // BACAlphaBonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string SourceMID;                 // BACAlphaBonus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string RRN;                 // Retrieval Reference Number of txn
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string EMVApplication;
            /// <summary>
            /// WriteRespToTxt treats only the exact value "Y" as contactless; anything else,
            /// including an empty string, gives "D@3".
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXSIZE)]
            public string Contactless;
        };

        /// <summary>
        /// A bool return uses the default interop marshalling, which reads a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("SerialInterface.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Active();

        /// <summary>
        /// Both structures are passed by reference so the native side can write into the reply.
        /// EpayTransaction treats a return of 0 as approved and writes any other value as the
        /// response code.
        /// </summary>
        [DllImport("SerialInterface.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 eftPOS_Request(ref REQUESTSTRUCTURE ReqStruct, ref REPLYSTRUCTURE RepStruct);

        [DllImport("SerialInterface.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCancel();

        [DllImport("SerialInterface.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetCancel();

        /// <summary>
        /// Expects "type#amount" or "type#amount#reference"; the third part is read only for type
        /// "4". The return value only says whether a reply file was found and parsed; a declined
        /// card still returns true, with "success":false inside the JSON. EpayTransaction's own
        /// return value is not used.
        /// </summary>
        public static bool DoEpayTransaction(int cmd, string inputString, out StringBuilder outResponse)
        {
            string outRes;
            string[] str = inputString.Split('#');
            // Non-negative value from a time-seeded generator. It travels to WriteRespToTxt as the
            // third argument token and becomes part of the temp file name read back below.
            int refnum = new Random().Next();
            // Drops the decimal point and left-pads to 12 digits: "12.50" becomes "1250", then
            // "000000001250". An amount written without decimals, such as "12", becomes
            // "000000000012".
            string tranamt = str[1].Replace(".", string.Empty);
            tranamt = tranamt.PadLeft(12, '0');
                
            // Types "1" and "9" send the same three tokens. Any other type sends nothing, so no
            // file is found and the generic error is returned.
            if (str[0] == "1")
            {
                EpayTransaction(str[0] + " " + tranamt + " " + refnum.ToString());
            }
            else if (str[0] == "9")
            {
                EpayTransaction(str[0] + " " + tranamt + " " + refnum.ToString());
            }
            else if (str[0] == "4")
            {
                // Example: "4#10.00#123456" sends "4 000000001000 <refnum> 123456", and
                // EpayTransaction uses "123456" as the external reference number.
                EpayTransaction(str[0] + " " + tranamt + " " + refnum.ToString() + " " + str[2]);
            }

            // Must build the same name as WriteRespToTxt: "Epay" + refnum + ".txt" in the user
            // temp folder.
            string tmpFile = Path.Combine(Path.GetTempPath(), "Epay" + refnum.ToString() + ".txt");
            // No reply file is written for another type, or when the driver call threw.
            if (!File.Exists(tmpFile))
            {
                outResponse = new StringBuilder("{\"success\":false,\"error\":\"" + GetError(string.Empty) + "\"}");
                return false;
            }
            string[] lines = File.ReadAllLines(tmpFile);
            // The first line is always "respCode:<code>"; only the text between the first and
            // second colon is kept as the value.
            string code = lines[0].Split(':')[1];

            // "00" and "A2" count as approved; every other code, including a nonzero driver return
            // such as "2005", is reported through GetError.
            if (code == "00" || code == "A2")
            {
                outRes = "{\"success\":true,\"";
            }
            else
            {
                outRes = "{\"success\":false,\"error\":\"" + GetError(code) + "\",\"";
            }

            string tmpOut = outRes + lines[0].Split(':')[0] + "\":\"" + code + "\",\"" +
                             lines[1].Split(':')[0] + "\":\"" + lines[1].Split(':')[1] + "\",\"" +
                             lines[2].Split(':')[0] + "\":\"" + lines[2].Split(':')[1] + "\",\"" +
                             lines[3].Split(':')[0] + "\":\"" + lines[3].Split(':')[1] + "\",\"" +
                             lines[4].Split(':')[0] + "\":\"" + lines[4].Split(':')[1] + "\",\"" +
                             lines[5].Split(':')[0] + "\":\"" + lines[5].Split(':')[1] + "\",\"" +
                             lines[6].Split(':')[0] + "\":\"" + lines[6].Split(':')[1] + "\",\"" +
                             lines[7].Split(':')[0] + "\":\"" + lines[7].Split(':')[1] + "\",\"" +
                             lines[8].Split(':')[0] + "\":\"" + lines[8].Split(':')[1] + "\",\"" +
                             lines[9].Split(':')[0] + "\":\"" + lines[9].Split(':')[1] + "\",\"" +
                             lines[10].Split(':')[0] + "\":\"" + lines[10].Split(':')[1] + "\"}";
            
            outResponse = new StringBuilder(tmpOut);

            // The file is deleted only on this path; when parsing throws, it stays in the temp
            // folder.
            if (tmpFile != "" && File.Exists(tmpFile))
            {
                File.Delete(tmpFile);
            }
            return true;
        }

        /// <summary>
        /// Maps a response code to a message; unknown codes and the empty string get the default.
        /// The codes are distinct, so at most one test matches even though every test runs.
        /// Four-digit codes come from the driver's return value; two-character codes come from the
        /// reply's ResponseCode.
        /// </summary>
        public static string GetError(string AMessage)
        {
            var msg = "Error in communication";

            if (AMessage == "1000") msg = "External reference (invoice) number shouldn’t be more than 30 chars. long";
            if (AMessage == "1001") msg = "External reference (invoice) number shouldn’t be blank or null";
            if (AMessage == "1002") msg = "Transaction type length should be 1 byte long";
            if (AMessage == "1003") msg = "Transaction amount should be 12 digits (right justified zero filled";
            if (AMessage == "1004") msg = "Tip amount should be 12 digits (right justified zero filled)";
            if (AMessage == "1005") msg = "Installments (XX) & Grace period (XX) defined in 4 consecutive digits";
            if (AMessage == "1006") msg = "Invalid transaction type";
            if (AMessage == "1007") msg = "Transaction amount should be 0 for Batch Close";
            if (AMessage == "1008") msg = "Transaction amount should be greater than 0";
            if (AMessage == "1009") msg = "Tip amount should be 0 for a non-TIP transaction";
            if (AMessage == "1010") msg = "Tip amount cannot be 0 for TIP adjustment transaction";
            if (AMessage == "1011") msg = "Installments should be 0 for this transaction type";
            if (AMessage == "1012") msg = "Redeem amount cannot be 0 for loyalty transaction";
            if (AMessage == "1013") msg = "Invalid ‘SchemeType’ value (should be 0, 1 or 2)";
            if (AMessage == "1014") msg = "Transaction Type not supported for selected Scheme Type";
            if (AMessage == "1015") msg = "Invalid ‘PrintReceipt’ value (should be Y or N)";
            if (AMessage == "1016") msg = "Invalid ‘AskForCard’ value (should be 0,1 or 2)";

            if (AMessage == "1200") msg = "Receipt message failed";
            if (AMessage == "1201") msg = "Error in opening Receipt/ECRVoucher file";
            if (AMessage == "1202") msg = "Error in writing Receipt/ECRVoucher file";
            if (AMessage == "1203") msg = "Error in closing Receipt/ECRVoucher files";
            if (AMessage == "1204") msg = "Error in creating Receipt/ECRVoucher files";

            if (AMessage == "2000") msg = "Initialization error in request structure";
            if (AMessage == "3000") msg = "Initialization error in request structure";
            if (AMessage == "2001") msg = "Error opening COM port (Restart ECR/PC)";
            if (AMessage == "3001") msg = "Socket initialization failed";
            if (AMessage == "2002") msg = "Unable to initialize COM port. Check baud rate or other setup settings";
            if (AMessage == "2003") msg = "Unable to transmit data on COM port";
            if (AMessage == "2004") msg = "Transaction already in progress";
            if (AMessage == "2005") msg = "Interface timed out. Check cable connection";
            if (AMessage == "3005") msg = "Interface timed out. Check cable connection";
            if (AMessage == "2007") msg = "Transaction interrupted by user";
            if (AMessage == "3007") msg = "Transaction interrupted by user";
            if (AMessage == "3003") msg = "Socket initialization failed";
            if (AMessage == "2008") msg = "LRC Error";
            if (AMessage == "2009") msg = "Acknowledgment not received";
            if (AMessage == "2010") msg = "Interface timed out while waiting for host’s response";
            if (AMessage == "2011") msg = "Protocol sequence error";

            if (AMessage == "7004") msg = "Referral – Please call the bank for voice authorization";
            if (AMessage == "7005") msg = "Bank is currently unavailable (switcher response)";
            if (AMessage == "01") msg = "Referral – Please call the bank";
            if (AMessage == "02") msg = "Referral – Please call the bank";
            if (AMessage == "03") msg = "Error with merchant TID/MID - Call Euronet";
            if (AMessage == "56") msg = "Invalid Card Token was sent in Request Structure";
            if (AMessage == "80") msg = "Error in Batch Number - Call Euronet";
            if (AMessage == "89") msg = "Locked / Non-activated MID/TID - Call Euronet";
            if (AMessage == "95") msg = "Batch not balanced - Call Euronet";
            if (AMessage == "A1") msg = "Card is not eligible for Alpha Bonus loyalty scheme";
            if (AMessage == "Ι1") msg = "Installments not supported";
            if (AMessage == "Ι2") msg = "Installment amount below minimum allowed";
            if (AMessage == "N7") msg = "Invalid transaction (Problem in CVV2)";
            if (AMessage == "other") msg = "Invalid transaction / Do not honor";

            return msg;
        }



        /// <summary>
        /// Takes "type amount refnum [reference]" and returns 0 when the native call returns 0,
        /// otherwise 1. Before each request it sets the ECSGDLL environment variable to euronet.ini
        /// in the folder of the running assembly.
        /// </summary>
        public static int EpayTransaction(string args)
        {
            string extranumber;
            UInt32 retVal = 0;
            // set env here
            Environment.SetEnvironmentVariable("ECSGDLL", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\euronet.ini");                      

            string[] str = args.Split(' ');
            // Only type "4" uses a caller-supplied external reference; every other type gets a
            // random number.
            if (str[0] == "4")
            {
                extranumber = str[3];
            }
            else
            {
                // The upper bound is exclusive, so the value falls between 1 and 999999998.
                int rnd = new Random().Next(1, 999999999);
                extranumber = rnd.ToString();
            }

            // Tip is twelve zeros and installments "0000"; the scheme, receipt and card-prompt
            // options are fixed to "0", "Y" and "1" for every request.
            REQUESTSTRUCTURE exampleI = new REQUESTSTRUCTURE
            {
                ExternalReferenceNumber = extranumber,
                TransactionType = str[0],
                OriginalTransactionAmount = str[1],
                TipAmount = "000000000000",
                Installments = "0000",
                SchemeType = "0",
                PrintReceipt = "Y",
                AskForCard = "1"
            };
            
            // An empty reply; the native call is expected to fill its inline buffers.
            REPLYSTRUCTURE exampleO = new REPLYSTRUCTURE();

            try
            {
                retVal = eftPOS_Request(ref exampleI, ref exampleO);
                // The file is written for both outcomes and is named after the third token, which
                // DoEpayTransaction sets to its refnum.
                WriteRespToTxt(str[2], retVal, exampleO);

                if (retVal == 0) //CARD_APPROVED
                {
                    return 0;
                }
                else
                {
                    return 1;       // UNSUCCSESFULL
                }

            }
            catch (System.Exception e)
            {
                // On an exception nothing is written to the temp file, so DoEpayTransaction
                // answers an error. The user also sees the message box.
                MessageBox.Show(e.Message);
                // The reply file is not written when the exception comes from eftPOS_Request or
                // from WriteRespToTxt itself.
                return 1;
            }
        }


        /// <summary>
        /// Writes exactly eleven lines in the order DoEpayTransaction reads them, overwriting any
        /// file with the same name. AWrkStnNo receives the reference number token, not a separate
        /// value.
        /// </summary>
        private static void WriteRespToTxt(string AWrkStnNo, UInt32 AErrorCode, REPLYSTRUCTURE resp)
        {
            var myCode = "  ";
            // A nonzero driver return becomes its decimal text, so 2005 is written as "2005" and
            // GetError can map it; otherwise the terminal's ResponseCode, such as "00", is
            // written.
            if (AErrorCode != 0) myCode = AErrorCode.ToString();
            else myCode = resp.ResponseCode;

            string path = Path.GetTempPath();
            string tempFileName = "Epay" + AWrkStnNo + ".txt";
            path = Path.Combine(path, tempFileName);

            var str1 = "respCode:" + CheckNull(myCode);
            var str2 = "accNum:" + HideAccountNum(CheckNull(resp.PAN.Trim()));
            var str3 = "bankID: " + CheckNull(resp.AcquiringBankID.Trim());
            var str4 = "cardType:" + CheckNull(resp.CardName.Trim());
            var str5 = "";
            // The paymentSpec value depends only on the Contactless flag.
            if (resp.Contactless == "Y")
                str5 = "P@3";
            else
                str5 = "D@3";
            var str6 = "paymentSpec:" + str5;

            var str7 = "refNum:" + CheckNull(resp.ExternalReferenceNumber.Trim());
            // Always written as 1, even though the request sends "0000" and the reply has its own
            // Installments field.
            var str8 = "installments:1";
            var str9 = "rrn:" + CheckNull(resp.RRN.Trim());
            var str10 = "batchNum:" + CheckNull(resp.BatchNumber.Trim());
            var str11 = "authCode:" + CheckNull(resp.AuthorizationID.Trim());
            var str12 = "cardHolder:" + CheckNull(resp.CardholderName.Trim());

            // str5 is only a fragment of str6 and is left out; the array order sets the index of
            // each key in the JSON.
            String[] res = { str1, str2, str3, str4, str6, str7, str8, str9, str10, str11, str12 };

            System.IO.File.WriteAllLines(path, res);
        }

        /// <summary>
        /// Replaces an empty string with a single space. Any other value, including null, is
        /// returned as is.
        /// </summary>
        public static string CheckNull(string args)
        {
            if (args != "")
                return args;
            else
                return " ";
        }

        /// <summary>
        /// Keeps the first three and last three characters and replaces everything in between with
        /// '*'. For example, "1234567890123456" becomes "123**********456". Strings of six
        /// characters or fewer come back unchanged.
        /// </summary>
        public static string HideAccountNum(string args)
        {
            StringBuilder sb = new StringBuilder(args);

            // The bound is recomputed on each pass, but replacing characters never changes the
            // length, so it stays at Length - 3.
            for (int i = 3; i < sb.Length - 3; i++)
            {
                sb[i] = '*';
            }
            return sb.ToString();
        }

    }
}
