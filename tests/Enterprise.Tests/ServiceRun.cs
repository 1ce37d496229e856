using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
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
    public sealed class ServiceRun : IDisposable
    {
        static int nextPort = 18733;

        public static readonly string Root = FindRoot();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "edpos-" + Guid.NewGuid().ToString("N"));
        public readonly string Address;
        public string LogFile { get { return Path.Combine(Folder, "EDPOSSVR.log"); } }
        public readonly Process Service;

        public ServiceRun(params string[] settings)
        {
            Address = "http://127.0.0.1:" + Interlocked.Increment(ref nextPort) + "/EDPOSSVR/";
            string build = Path.Combine(Root, "001_DORRERIO", "src", "bin", Configuration, "net48");
            Directory.CreateDirectory(Folder);
            foreach (var file in Directory.GetFiles(build)) File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));

            string configFile = Path.Combine(Folder, "DORRERIO.exe.config");
            var config = XDocument.Load(configFile);
            var overrides = new[] { "LogFile", LogFile }.Concat(settings).ToArray();
            for (int i = 0; i < overrides.Length; i += 2)
                config.Descendants("add").Single(a => (string)a.Attribute("key") == overrides[i]).SetAttributeValue("value", overrides[i + 1]);
            config.Descendants("add").Single(a => a.Attribute("baseAddress") != null).SetAttributeValue("baseAddress", Address);
            config.Save(configFile);

            Service = Start("mono-service", "--no-daemon -l:" + Path.Combine(Folder, "lock") + " " + Path.Combine(Folder, "DORRERIO.exe"));
            Wait(() => LogText().Contains("Service started"), "the service start");
        }

        public static string Configuration
        {
            get { return new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name; }
        }

        public string LogText()
        {
            if (!File.Exists(LogFile)) return "";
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
            if (from != null)
                request.ServicePoint.BindIPEndPointDelegate = (point, remote, retries) => new IPEndPoint(IPAddress.Parse(from), 0);
            byte[] body = Encoding.UTF8.GetBytes(
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" " +
                "xmlns:a=\"http://schemas.datacontract.org/2004/07/DORRERIO.ServiceModel\"><s:Body><" + operation +
                " xmlns=\"http://DORRERIO.ServiceModel.Terminals\">" + arguments + "</" + operation + "></s:Body></s:Envelope>");
            using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            using (var response = request.GetResponse())
                return XDocument.Load(response.GetResponseStream()).Descendants().First(e => e.Name.LocalName == operation + "Result");
        }

        public static string Value(XElement element, string name)
        {
            return element.Descendants().First(e => e.Name.LocalName == name).Value;
        }

        public static Process Start(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            var process = Process.Start(info);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static void Wait(Func<bool> condition, string what)
        {
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition(), "timed out waiting for " + what);
        }

        /// <summary>
        /// Ends the service as a kill of mono-service does, so that OnStop runs.
        /// </summary>
        public void Stop()
        {
            if (Service.HasExited) return;
            Process.Start("kill", Service.Id.ToString()).WaitForExit();
            Service.WaitForExit(10000);
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Folder, true);
        }

        static string FindRoot()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Enterprise.sln"))) folder = folder.Parent;
            return folder.FullName;
        }
    }
}
