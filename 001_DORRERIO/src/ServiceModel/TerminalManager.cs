/*
 * Implements the terminal operations the service exposes. Each public call first checks the
 * caller's IP address against the PermitEndpoints list. It then takes a static mutex, so only one
 * call at a time talks to the terminal. Next it builds a request and sends it over TCP or through
 * the shared serial terminal object, depending on ConnectionMode. Results start out marked as
 * errors, and failures are logged and swallowed, so callers see only IsError or false. Initialize
 * must succeed before DoTransaction sends anything, and it stores the merchant id that unattended
 * requests and TCP pings carry.
 */
using DORRERIO.ServiceModel.Properties;
using DORRERIO.ServiceModel.Terminals.tcp;
using DORRERIO.Terminals;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Configuration;
using System.Net.Configuration;
using System.Threading;
using System.Reflection;

namespace DORRERIO.ServiceModel
{
    public sealed class TerminalManager : ITerminalOperations
    {
        /// <summary>
        /// Read once, when the type is initialized; a later change to ConnectionMode takes effect
        /// only after the process restarts.
        /// </summary>
        private static bool connectionModeTcp = (ConfigurationManager.AppSettings["ConnectionMode"] == "1") ? true : false;
        /// <summary>
        /// One terminal object is shared by every call and instance; it also keeps the merchant id,
        /// terminal id and version that Initialize copies in.
        /// </summary>
        private static Worldline dorrerioTerminal = new Worldline();

        /// <summary>
        /// Static initializers run in text order, so this line must stay below connectionModeTcp
        /// and dorrerioTerminal. The constructor reads both, and if this line were placed above
        /// them it would see false and null.
        /// </summary>
        private static readonly TerminalManager _instance = new TerminalManager();

        /// <summary>
        /// The number of milliseconds each call waits for the mutex. When the wait runs out, the
        /// call does no terminal work and returns its default error result.
        /// </summary>
        private static readonly int _syncTimeout = int.Parse(ConfigurationManager.AppSettings["SyncProcessTimeout"]);
        /// <summary>
        /// An unnamed mutex shared by all calls in this process. The thread that acquires it owns
        /// it, so each release sits in a finally on that same thread.
        /// </summary>
        private static Mutex _mutex = new Mutex();

        /// <summary>
        /// Set by the first Initialize whose exchange returns without throwing; DoTransaction sends
        /// nothing while it is false.
        /// </summary>
        private static bool _isInitialized = false;
        /// <summary>
        /// Read per instance and used only by TestCommunication in TCP mode; DoTransaction and
        /// DoBatchClose use the terminal object's TerminalMode instead.
        /// </summary>
        private bool TerminalModeUnattended = bool.Parse(ConfigurationManager.AppSettings["UnAttendedTerminal"]);

        /// <summary>
        /// Matched exactly and case-sensitively against the caller's address; the entries are not
        /// trimmed.
        /// </summary>
        List<string> clientsAllowed;

        private TerminalManager()
        {
            Log.Logger.Instance.Info("TerminalManager!");

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szEnter));

           

            if (connectionModeTcp)
            {
               
            }
            else
            {
                // The serial line is fixed at 8 data bits, no parity and one stop bit; only the
                // baud rate comes from configuration, and it must parse as an int.
                dorrerioTerminal.SerialPort.BaudRate = int.Parse(ConfigurationManager.AppSettings["SerialBaudrate"]);
                dorrerioTerminal.SerialPort.Parity = System.IO.Ports.Parity.None;
                dorrerioTerminal.SerialPort.DataBits = 8;
                dorrerioTerminal.SerialPort.StopBits = System.IO.Ports.StopBits.One;
            }
            clientsAllowed = new List<string>(ConfigurationManager.AppSettings["PermitEndpoints"].Split(','));

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szExit));
        }

        public static TerminalManager Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Reads the remote address from the current WCF message. Outside a WCF call, or when the
        /// property is missing, the exception is logged and an empty string is returned.
        /// </summary>
        private string GetClientIpAddress()
        {
            string ipAddress = string.Empty;

            try
            {
                OperationContext context = OperationContext.Current;
                System.ServiceModel.Channels.MessageProperties prop = context.IncomingMessageProperties;
                System.ServiceModel.Channels.RemoteEndpointMessageProperty endpointProperty =
                    prop[System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name]
                        as System.ServiceModel.Channels.RemoteEndpointMessageProperty;

                ipAddress = endpointProperty.Address;
            }
            catch (Exception ex)
            {
                Log.Logger.Instance.Error(string.Format("{0}::{1}_{2} {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szError, ex.Message));
            }

            return ipAddress;
        }

        /// <summary>
        /// Returns true when the address is not in clientsAllowed, and passes the address out for
        /// the warning log. An empty address from a failed lookup is allowed only if the list has
        /// an empty entry, as "a,,b" or a trailing comma would produce.
        /// </summary>
        private bool IsClientAccessRestricted(out string ip)
        {
            bool isAllowed = false;

            ip = GetClientIpAddress();
            isAllowed = clientsAllowed.Contains(ip);

            return !isAllowed;
        }

        public PosStaticData Initialize()
        {
            string ip;

            // Starts as an error, so a denied caller, a mutex timeout or an exception all return
            // IsError true unless the terminal's reply changes it.
            PosStaticData results = new PosStaticData { IsError = true };

            if (IsClientAccessRestricted(out ip))
            {
                Log.Logger.Instance.Warning(string.Format("{0}::{1}_{2} {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szUnauthorized, ip));

                return results;
            }

            // WaitOne returns false once _syncTimeout runs out; the whole exchange is then skipped
            // and the default result is logged and returned.
            if (_mutex.WaitOne(_syncTimeout))
            {
                Log.Logger.Instance.Info(string.Format("{0}::{1}_{2} -- {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szEnter, ip));

                try
                {
                    // The Login reply fills the static data; the terminal's merchant id, terminal
                    // id and version are copied from it below.
                    ServicesRequest req = new ServicesRequest { CommandCode = DiagnosticsCommand.Login };

                    if (connectionModeTcp)
                    {
                        WorldlineTcp.execute(req, results);
                    }
                    else
                    {
                        if (!dorrerioTerminal.SerialPort.Open(ConfigurationManager.AppSettings["SerialPort"]))
                            Log.Logger.Instance.Fatal($"{Resources.szCommError} {dorrerioTerminal.SerialPort.PortName}");

                        dorrerioTerminal.Execute(req, results);
                    }

                    // update terminal and merchant id
                    dorrerioTerminal.MerchantId = results.MerchantId;
                    dorrerioTerminal.TerminalId = results.TerminalId;
                    dorrerioTerminal.TerminalVersion = results.TerminalVersion;

                    // Set whenever the exchange returns without throwing, whatever results.IsError
                    // holds; an exception skips this line and leaves the flag unchanged.
                    _isInitialized = true;
                }
                catch (Exception ex)
                {
                    Log.Logger.Instance.Error(string.Format("{0}::{1}_{2} {3}",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szError, ex.Message));
                }
                finally
                {
                    // Released in finally, so an exception cannot leave the mutex held, which
                    // would make every later call wait out its timeout and fail.
                    _mutex.ReleaseMutex();
                }
                Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szExit));
            }

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} {3}",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szResult, (!results.IsError).ToString()));

            return results;
        }

        public bool TestCommunication()
        {
            string ip;

            bool results = false;
            if (IsClientAccessRestricted(out ip))
            {
                Log.Logger.Instance.Warning(string.Format("{0}::{1}_{2} {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szUnauthorized, ip));

                return results;
            }

            if (_mutex.WaitOne(_syncTimeout))
            {
                Log.Logger.Instance.Info(string.Format("{0}::{1}_{2} -- {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szEnter, ip));

                try
                {
                    ServicesRequest req = new ServicesRequest { CommandCode = DiagnosticsCommand.Ping };
                    // A generic reply holder; its IsOK check becomes the boolean result.
                    GenericVASData gvr = new GenericVASData();

                    if (connectionModeTcp)
                    {
                        // This uses the UnAttendedTerminal setting. DoTransaction and DoBatchClose
                        // use dorrerioTerminal.TerminalMode instead.
                        if (TerminalModeUnattended)
                        { 
                            req.eid = dorrerioTerminal.MerchantId;
                        }

                        WorldlineTcp.execute(req, gvr);
                    }
                    else
                    {
                        if (!dorrerioTerminal.SerialPort.Open(ConfigurationManager.AppSettings["SerialPort"]))
                            Log.Logger.Instance.Fatal($"{Resources.szCommError} {dorrerioTerminal.SerialPort.PortName}");

                        dorrerioTerminal.Execute(req, gvr);
                    }

                    // Reached only when the exchange returns; an exception leaves results false,
                    // the same value a denied caller or a mutex timeout gets.
                    results = gvr.IsOK();
                }
                catch (Exception ex)
                {
                    Log.Logger.Instance.Error(string.Format("{0}::{1}_{2} {3}",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szError, ex.Message));
                }
                finally
                {
                    _mutex.ReleaseMutex();
                }
                Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szExit));
            }

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} {3}",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szResult, results.ToString()));

            return results;
        }

        public TransactionData DoTransaction(Request request)
        {
            // Resets IsValid before the rules run, because the check after them reads this flag to
            // decide whether the request passed.
            if (request != null) request.IsValid = true;
            string ip;

            // A null request gets the financial error result, as the check below sends nothing.
            LocalTransactionData results = new LocalTransactionData(request?.MessageType ?? MessageType.FinancialTransaction) { IsError = true };
            if (IsClientAccessRestricted(out ip))
            {
                Log.Logger.Instance.Warning(string.Format("{0}::{1}_{2} {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szUnauthorized, ip));

                // Unlike the other operations, every path here, this one included, returns the
                // result through CloneToWireFormat.
                return results.CloneToWireFormat();
            }

            // Before a successful Initialize, or with a null request, nothing is sent and the
            // error result is returned. Because this if has no braces, the mutex block below
            // depends on both conditions.
            if (_isInitialized && request != null)
            if (_mutex.WaitOne(_syncTimeout))
            {
                Log.Logger.Instance.Info(string.Format("{0}::{1}_{2}<{3}> -- {4}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szEnter, request.MessageType, ip));

                try
                {
                    // Dispatches on MessageType, not on the runtime type. If they disagree, the
                    // "as" cast gives null, the next switch throws NullReferenceException, and the
                    // catch logs it, leaving the error result.
                    switch (request.MessageType)
                    {
                        case MessageType.FinancialTransaction:
                            FinancialRequest fr = request as FinancialRequest;
                            
                            // Sale, Refund and PreAuth check the amount; Cancel and AdjustSale
                            // also check the receipt number; OfflineSale also checks the auth id.
                            // PostAuth is sent without rules, and any other type throws.
                            switch (fr.TransactionType)
                            {
                                case TransactionType.Sale:
                                case TransactionType.Refund:
                                case TransactionType.PreAuth:
                                    RulesEngine.ApplyRule<Request>(fr, new RuleAmount());
                                    break;
                                case TransactionType.Cancel:
                                case TransactionType.AdjustSale:
                                    RulesEngine.ApplyRules<Request>(fr, new List<IRule<Request>> {
                                        new RuleAmount(), new RuleReceiptNo()
                                    });
                                    break;
                                case TransactionType.OfflineSale:
                                    RulesEngine.ApplyRules<Request>(fr, new List<IRule<Request>> {
                                        new RuleAmount(), new RuleAuthId()
                                    });
                                    break;
                                case TransactionType.PostAuth:
                                    break;
                                default:
                                    Log.Logger.Instance.Error(Resources.szTnxType);
                                    throw new Exception(Resources.szTnxType);
                            }

                            // Rules report failure through IsValid. It is turned into an exception
                            // here, so the catch logs it and the error result is returned without
                            // sending.
                            if (!fr.IsValid)
                            {
                                Log.Logger.Instance.Error(Resources.szConstraints);
                                throw new Exception(Resources.szConstraints);
                            }

                            if (connectionModeTcp)
                            {
                                // Only the TCP path copies the transaction type into the result
                                // before sending.
                                results.TransactionType = fr.TransactionType;
                            }

                            // An unattended terminal gets the request wrapped with the stored
                            // merchant id as its Eid; an attended one gets the request unchanged.
                            if (dorrerioTerminal.TerminalMode == TerminalMode.UnAttended)
                            {
                                var requestData = new UnAttendedFinancialRequest(fr, dorrerioTerminal.MerchantId);

                                if (connectionModeTcp)
                                {
                                    WorldlineTcp.execute(requestData, results);
                                }
                                else
                                {
                                    if (!dorrerioTerminal.SerialPort.Open(ConfigurationManager.AppSettings["SerialPort"]))
                                        Log.Logger.Instance.Fatal($"{Resources.szCommError} {dorrerioTerminal.SerialPort.PortName}");

                                    dorrerioTerminal.Execute(requestData, results);
                                }
                            }
                            else
                            {
                                if (connectionModeTcp)
                                {
                                    WorldlineTcp.execute(request, results);
                                }
                                else
                                {
                                    if (!dorrerioTerminal.SerialPort.Open(ConfigurationManager.AppSettings["SerialPort"]))
                                        Log.Logger.Instance.Fatal($"{Resources.szCommError} {dorrerioTerminal.SerialPort.PortName}");

                                    dorrerioTerminal.Execute(request, results);
                                }
                            }
                            break;
                        case MessageType.AtomicLoyaltyTransaction:
                            LoyaltyRequest lr = request as LoyaltyRequest;

                            // An inquiry needs no rules, a redemption checks the amount, and a
                            // void redemption also checks the receipt number; any other type
                            // throws.
                            switch (lr.TransactionType)
                            {
                                case TransactionType.LoyaltyInquiry:
                                    break;
                                case TransactionType.LoyaltyRedemption:
                                    RulesEngine.ApplyRule<Request>(lr, new RuleAmount());
                                    break;
                                case TransactionType.LoyaltyVoidRedemption:
                                    RulesEngine.ApplyRules<Request>(lr, new List<IRule<Request>> {
                                        new RuleAmount(), new RuleReceiptNo()
                                    });
                                    break;
                                default:
                                    Log.Logger.Instance.Error(Resources.szTnxType);
                                    throw new Exception(Resources.szTnxType);
                            }

                            if (!lr.IsValid)
                            {
                                Log.Logger.Instance.Error(Resources.szConstraints);
                                throw new Exception(Resources.szConstraints);
                            }

                            if (connectionModeTcp)
                            {
                                results.TransactionType = lr.TransactionType;
                            }

                            if (dorrerioTerminal.TerminalMode == TerminalMode.UnAttended)
                            {
                                var requestData = new UnAttendedLoyaltyRequest(lr, dorrerioTerminal.MerchantId);
                                
                                if (connectionModeTcp)
                                {
                                    WorldlineTcp.execute(requestData, results);
                                }
                                else
                                {
                                    dorrerioTerminal.Execute(requestData, results);
                                }
                            }
                            else
                            {
                                if (connectionModeTcp)
                                {
                                    WorldlineTcp.execute(request, results);
                                }
                                else
                                {
                                    dorrerioTerminal.Execute(request, results);
                                }
                            }
                            break;
                        default:
                            Log.Logger.Instance.Error(Resources.szMessageInvalid);
                            throw new Exception(Resources.szMessageInvalid);
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the block ends here, validation exceptions included;
                    // results keeps whatever the exchange had set, and IsError stays true if
                    // nothing replaced it.
                    Log.Logger.Instance.Error(string.Format("{0}::{1}_{2} {3}",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szError, ex.Message));
                }
                finally
                {
                    _mutex.ReleaseMutex();
                }

                Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szExit));
            }

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} {3}",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szResult, (!results.IsError).ToString()));

            return results.CloneToWireFormat();
        }

        public BatchTotalsData AskBatchTotals()
        {
            string ip;

            var results = new BatchTotalsData { IsError = true };
            if (IsClientAccessRestricted(out ip))
            {
                Log.Logger.Instance.Warning(string.Format("{0}::{1}_{2} {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szUnauthorized, ip));

                return results;
            }

            if (_mutex.WaitOne(_syncTimeout))
            {
                Log.Logger.Instance.Info(string.Format("{0}::{1}_{2} -- {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szEnter, ip));

                try
                {
                    // CurrentTotals reads the totals of the open batch; DoBatchClose below sends
                    // CloseBatch instead.
                    var request = new BatchRequest { CommandCode = BatchCommand.CurrentTotals };

                    if (connectionModeTcp)
                    {
                        WorldlineTcp.execute(request, results);
                    }
                    else
                    {
                        if (!dorrerioTerminal.SerialPort.Open(ConfigurationManager.AppSettings["SerialPort"]))
                            Log.Logger.Instance.Fatal($"{Resources.szCommError} {dorrerioTerminal.SerialPort.PortName}");

                        dorrerioTerminal.Execute(request, results);
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Instance.Error(string.Format("{0}::{1}_{2} {3}",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szError, ex.Message));
                }
                finally
                {
                    _mutex.ReleaseMutex();
                }
                Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szExit));
            }

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} {3}",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szResult, (!results.IsError).ToString()));

            return results;
        }

        public BatchCloseData DoBatchClose()
        {
            string ip;

            var results = new BatchCloseData { IsError = true };
            if (IsClientAccessRestricted(out ip))
            {
                Log.Logger.Instance.Warning(string.Format("{0}::{1}_{2} {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szUnauthorized, ip));

                return results;
            }

            if (_mutex.WaitOne(_syncTimeout))
            {
                Log.Logger.Instance.Info(string.Format("{0}::{1}_{2} -- {3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szEnter, ip));

                try
                {
                    // The print flag follows the terminal mode: unattended terminals get false and
                    // attended ones get true.
                    var request = new BatchRequest { CommandCode = BatchCommand.CloseBatch, UseTerminalPrinter = dorrerioTerminal.TerminalMode == TerminalMode.UnAttended ? false : true };

                    if (connectionModeTcp)
                    {
                        WorldlineTcp.execute(request, results);
                    }
                    else
                    {
                        if (!dorrerioTerminal.SerialPort.Open(ConfigurationManager.AppSettings["SerialPort"]))
                            Log.Logger.Instance.Fatal($"{Resources.szCommError} {dorrerioTerminal.SerialPort.PortName}");

                        dorrerioTerminal.Execute(request, results);
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Instance.Error(string.Format("{0}::{1}_{2} {3}",
                        GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szError, ex.Message));
                }
                finally
                {
                    _mutex.ReleaseMutex();
                }
                Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} ",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szExit));
            }

            Log.Logger.Instance.Debug(string.Format("{0}::{1}_{2} {3}",
                GetType().Name, MethodBase.GetCurrentMethod().Name, Resources.szResult, (!results.IsError).ToString()));

            return results;
        }
    }
}
