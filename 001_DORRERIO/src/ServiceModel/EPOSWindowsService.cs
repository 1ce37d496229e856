/*
 * Runs the terminal operations as a Windows service. Main hands the service to the service control
 * manager. OnStart sets up logging, opens a WCF ServiceHost for TerminalManager and, when the
 * ConnectionMode setting is "1", starts the TCP terminal connection. OnStop closes that TCP
 * connection and then the host. ConnectionMode is read again on stop, so the TCP connection is
 * closed only if the configuration still holds "1" at that moment.
 */
using DORRERIO.Log;
using DORRERIO.ServiceModel.Terminals;
using DORRERIO.ServiceModel.Terminals.tcp;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
namespace DORRERIO.ServiceModel
{
    public class EPOSWindowsService : ServiceBase
    {
        /// <summary>
        /// Null until OnStart opens a host and again after OnStop; OnStop checks for null to decide
        /// whether there is anything to stop or log.
        /// </summary>
        public ServiceHost serviceHost = null;
        
        /// <summary>
        /// This name must match the ServiceName that ProjectInstaller registers, or the service
        /// control manager cannot tie the running process to the installed service.
        /// </summary>
        public EPOSWindowsService()
        {
            // set service name used during service configuration
            ServiceName = "EDPOSSVR";
        }

        // Start here
        public static void Main()
        {
            ServiceBase.Run(new EPOSWindowsService());
        }

        // Called on service start
        protected override void OnStart(string[] args)
        {
            if (serviceHost != null)
            {
                serviceHost.Close();
            }
           
            // Logging is configured before the host opens, so the start entry below and any
            // messages from the service code are written to the file.
            InitializeLogger();
            
            // prepare
            serviceHost = new ServiceHost(typeof(TerminalManager));
            serviceHost.Open();

            Assembly thisAssem = Assembly.GetExecutingAssembly();

            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(thisAssem.Location);
            string version = fvi.FileVersion;

            Log.Logger.Instance.Info("Service started. -- File version: " + version);

            bool connectionModeTcpTest = (ConfigurationManager.AppSettings["ConnectionMode"] == "1") ? true : false;
            if (connectionModeTcpTest) 
            {
                WorldlineTcp.startConnection();
            }
        }

        // Called on service stop
        protected override void OnStop()
        {
            if (serviceHost != null)
            {
                bool connectionModeTcpCL = (ConfigurationManager.AppSettings["ConnectionMode"] == "1") ? true : false;
                if (connectionModeTcpCL)
                {
                    WorldlineTcp.closeConnection();
                }

                serviceHost.Close();
                serviceHost = null;

                Log.Logger.Instance.Info("Service stopped.");
            }
        }

        void InitializeLogger()
        {
            // set basic log severity
            String severity = ConfigurationManager.AppSettings["LogSeverity"];
            // The parse ignores letter case, so any casing of a member name is accepted; a missing
            // or unknown LogSeverity value makes Enum.Parse throw, and the service then fails to
            // start.
            LogSeverity sev = (LogSeverity)Enum.Parse(typeof(LogSeverity), severity, true);

            Logger.Instance.Severity = sev;

            // set log file
            ILog log = new ObserverLogToFile(ConfigurationManager.AppSettings["LogFile"]);
            // Empties the log file on every start, so entries from earlier runs are not kept.
            File.WriteAllText(ConfigurationManager.AppSettings["LogFile"], String.Empty);

            // attach
            Logger.Instance.Attach(log);
        }
    }
}
