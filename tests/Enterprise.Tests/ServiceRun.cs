/*
 * Builds and tears down one live service for a test: a private copy of the service's build output
 * with rewritten appSettings, the service under mono-service, and, depending on the link, a socat
 * pty pair and the PaymentTerminal program. The constructor runs Launch, which copies files,
 * rewrites the config, starts the processes in the order each link needs and waits on log lines;
 * if it fails, whatever was started is disposed. Tests then drive the service through Call with
 * SOAP fragments built by Financial and Loyalty, read fields with Value, and watch the terminal
 * through Requests and TerminalOutput. Dispose stops the service first so it can log its stop,
 * then kills the helper processes and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Enterprise.Tests
{
    /// <summary>
    /// Starts EDPOSSVR under mono-service as the README does, from a copy of its build output whose
    /// appSettings are overridden, and calls its operations with plain SOAP.
    /// </summary>
    public class ServiceRun : IDisposable
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A new folder under the temp path for each run; the build copy, config, log, lock file
        /// and pty links all live here, and Dispose deletes it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "edpos-" + Guid.NewGuid().ToString("N"));
        public readonly string Address;
        public string LogFile { get { return Path.Combine(Folder, "EDPOSSVR.log"); } }
        public Process Service;

        /// <summary>
        /// With no link, ConnectionMode is written as 0, and neither socat nor the terminal program
        /// is started.
        /// </summary>
        public ServiceRun(params string[] settings) : this(null, settings) { }

        /// <summary>
        /// link "serial" puts the terminal stand-in on a socat pty pair first, "tcp" connects it to
        /// the started service, as the README does.
        /// </summary>
        public ServiceRun(string link, params string[] settings)
        {
            // Both ports come from FreePort before anything starts: the HTTP port goes into the
            // service's baseAddress and the TCP port into TcpPort.
            Address = "http://127.0.0.1:" + FreePort() + "/EDPOSSVR/";
            string tcpPort = FreePort();
            try
            {
                Launch(link, tcpPort, settings);
            }
            catch
            {
                // Kills whatever Launch had started and deletes the folder before the exception
                // propagates, because a constructor that throws leaves no object for a using block
                // or a fixture to dispose.
                Dispose();
                throw;
            }
        }

        void Launch(string link, string tcpPort, string[] settings)
        {
            string build = Path.Combine(Root, "001_DORRERIO", "src", "bin", Configuration, "net48");
            Directory.CreateDirectory(Folder);
            // Only the top-level files of the build folder are copied, and the overrides below
            // rewrite this copy, never the build itself.
            foreach (var file in Directory.GetFiles(build)) File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));

            // Key/value pairs flattened into one sequence, with the caller's settings last. When a
            // key repeats, the later value wins: for example, ConnectionMode 0 from a null link
            // followed by 1 from the settings ends up as 1.
            var overrides = new[] { "LogFile", LogFile, "TcpPort", tcpPort, "ConnectionMode", link == "tcp" ? "1" : "0" }.Concat(settings);
            string preload = null;
            if (link == "serial")
            {
                string terminal = Path.Combine(Folder, "terminal"), service = Path.Combine(Folder, "service");
                // socat links two ptys. The terminal program opens the terminal link and the
                // service gets the service link as its SerialPort, so the serial line exists
                // before either of them starts.
                socat = Start("socat", "pty,raw,echo=0,link=" + terminal + " pty,raw,echo=0,link=" + service, null);
                Wait(() => File.Exists(terminal) && File.Exists(service), "the pty pair");
                Terminal = StartTerminal("--serial " + terminal);
                overrides = overrides.Concat(new[] { "SerialPort", service });
                // Loaded into the service process only, through LD_PRELOAD in Start.
                preload = Path.Combine(Root, "stubs", "ModemLines", "libmodemlines.so");
            }

            string configFile = Path.Combine(Folder, "DORRERIO.exe.config");
            var config = XDocument.Load(configFile);
            var pairs = overrides.ToArray();
            // Reads the pairs two at a time, so settings must have an even length. Single throws
            // unless exactly one add element has the key, so an unknown or duplicated key fails
            // the launch.
            for (int i = 0; i < pairs.Length; i += 2)
                config.Descendants("add").Single(a => (string)a.Attribute("key") == pairs[i]).SetAttributeValue("value", pairs[i + 1]);
            // The one add element that carries a baseAddress attribute gets the per-run HTTP
            // address, so Call and the service agree on the URL.
            config.Descendants("add").Single(a => a.Attribute("baseAddress") != null).SetAttributeValue("baseAddress", Address);
            config.Save(configFile);

            Service = Start("mono-service", "--no-daemon -l:" + Path.Combine(Folder, "lock") + " " + Path.Combine(Folder, "DORRERIO.exe"), null, preload);
            Wait(() => LogText().Contains("Service started"), "the service start");
            if (link != "tcp") return;
            // In tcp mode the terminal connects to the service's TcpPort, so it can start only
            // after the service has logged its start; the serial link starts it before the service
            // instead.
            Terminal = StartTerminal("--tcp 127.0.0.1:" + tcpPort);
            Wait(() => LogText().Contains("Socket connected"), "the terminal's connection");
        }

        Process socat;
        public Process Terminal;
        public readonly StringBuilder TerminalOutput = new StringBuilder();

        public Process StartTerminal(string arguments)
        {
            return Start("mono", Path.Combine(Root, "stubs", "PaymentTerminal", "bin", Configuration, "net48", "PaymentTerminal.exe") + " " + arguments, TerminalOutput);
        }

        /// <summary>
        /// The requests the terminal stand-in has received so far.
        /// </summary>
        public int Requests
        {
            // Counts the lines the terminal program printed that begin with "<- ". It takes the
            // same lock as the output handler in Start, which appends to the builder.
            get { lock (TerminalOutput) return TerminalOutput.ToString().Split('\n').Count(l => l.StartsWith("<- ")); }
        }

        static string FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped at once so
            // the service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public static string Configuration
        {
            // The name of the folder above the test binaries, for example Debug for
            // bin/Debug/net48. It is used to find the service and terminal builds of the same
            // configuration.
            get { return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name; }
        }

        public string LogText()
        {
            if (!File.Exists(LogFile)) return "";
            // FileShare.ReadWrite allows reading while the running service holds the log open for
            // writing. A missing log reads as empty, so Wait simply polls again.
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// Posts one operation and returns its result element. from picks the caller's address.
        /// </summary>
        public XElement Call(string operation, string arguments = "", string from = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Address);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"http://DORRERIO.ServiceModel.Terminals/ITerminalOperations/" + operation + "\"");
            // The ServicePoint for the address is shared across calls, so the bind delegate is set
            // on every call, and null restores the default local address. With keep-alive off,
            // each call opens a new connection, and the delegate applies to it.
            request.KeepAlive = false;
            request.ServicePoint.BindIPEndPointDelegate = from == null ? (BindIPEndPoint)null
                : (point, remote, retries) => new IPEndPoint(IPAddress.Parse(from), 0);
            // The envelope declares the i and a prefixes that the fragments from Financial and
            // Loyalty use, and the operation element carries the service's namespace.
            byte[] body = Encoding.UTF8.GetBytes(
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xmlns:a=\"http://schemas.datacontract.org/2004/07/DORRERIO.ServiceModel\"><s:Body><" + operation +
                " xmlns=\"http://DORRERIO.ServiceModel.Terminals\">" + arguments + "</" + operation + "></s:Body></s:Envelope>");
            using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            // Returns the first element named after the operation plus Result, for example
            // DoTransactionResult. An HTTP error status, such as a SOAP fault, throws WebException
            // from GetResponse instead.
            using (var response = request.GetResponse())
                return XDocument.Load(response.GetResponseStream()).Descendants().First(e => e.Name.LocalName == operation + "Result");
        }

        public static string Financial(string type, long amount, string receipt = null, string authId = null)
        {
            // Cashier 7 and ECRReferenceNumber 42 are fixed. A null receipt or authId becomes a
            // nil element, while an empty string gives an empty element, which is what the offline
            // sale refusal test passes.
            return "<request i:type=\"a:FinancialRequest\"><a:MessageType>FinancialTransaction</a:MessageType><a:Amount>" + amount +
                "</a:Amount>" + Element("AuthId", authId) + "<a:Cashier>7</a:Cashier><a:ECRReferenceNumber>42</a:ECRReferenceNumber>" +
                Element("ReceiptNumber", receipt) + "<a:TransactionType>" + type + "</a:TransactionType></request>";
        }

        public static string Loyalty(string type, long amount, string receipt = null)
        {
            return "<request i:type=\"a:LoyaltyRequest\"><a:MessageType>AtomicLoyaltyTransaction</a:MessageType><a:Amount>" + amount +
                "</a:Amount><a:Cashier>7</a:Cashier><a:ECRReferenceNumber>43</a:ECRReferenceNumber>" + Element("ReceiptNumber", receipt) +
                "<a:TransactionType>" + type + "</a:TransactionType><a:LoyaltyScheme>AlphaBonus</a:LoyaltyScheme></request>";
        }

        static string Element(string name, string value)
        {
            // Values are inserted as they are, without XML escaping.
            return value == null ? "<a:" + name + " i:nil=\"true\"/>" : "<a:" + name + ">" + value + "</a:" + name + ">";
        }

        public static string Value(XElement element, string name)
        {
            // Matches on local name only, ignoring namespaces. First throws
            // InvalidOperationException when no descendant has the name.
            return element.Descendants().First(e => e.Name.LocalName == name).Value;
        }

        static Process Start(string file, string arguments, StringBuilder output, string preload = null)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            // Standard error is redirected and read but never stored, which keeps its pipe
            // drained. Only standard output reaches the builder, and only when one is passed.
            if (preload != null) info.EnvironmentVariables["LD_PRELOAD"] = preload;
            var process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (output != null) lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static void Wait(Func<bool> condition, string what)
        {
            // Polls every 100 ms for up to 300 tries, about 30 seconds, then checks once more so
            // the assert reports the final state.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        /// <summary>
        /// Ends the service as a kill of mono-service does, so that OnStop runs.
        /// </summary>
        public void Stop()
        {
            if (Service == null || Service.HasExited) return;
            Process.Start("kill", Service.Id.ToString()).WaitForExit();
            Service.WaitForExit(10000);
        }

        public void Dispose()
        {
            Stop();
            // Once the service has stopped, any helper processes still running are killed.
            foreach (var process in new[] { Terminal, socat })
                if (process != null && !process.HasExited) process.Kill();
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }

        static string FindRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Enterprise.sln"))) folder = folder.Parent;
            return folder.FullName;
        }
    }
}
