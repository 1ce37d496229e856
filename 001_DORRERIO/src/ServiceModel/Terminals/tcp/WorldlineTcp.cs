/*
 * Runs one listening TCP connection for the POS terminal and turns it into a blocking
 * request/response call. startConnection creates the connection, wires up the three handlers and
 * starts listening. The connect and disconnect handlers set the shared connected flag. execute
 * serializes the request to JSON, sends it as ASCII bytes and blocks until the data-received or
 * disconnect handler signals or the configured timeout passes, then parses the shared tcpResponse
 * into the response. All state is static and shared by every caller.
 */
using DORRERIO.Log;
using DORRERIO.ServiceModel.Terminals.common_model.Request;
using System;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;

namespace DORRERIO.ServiceModel.Terminals.tcp
{
    public static class WorldlineTcp
    {
       /// <summary>
       /// These values are read once, when the type is initialized, so a missing or non-numeric
       /// setting makes the first use of the class throw. messageTimeout is passed to WaitOne,
       /// which takes milliseconds.
       /// </summary>
       private static int messageTimeout = int.Parse(ConfigurationManager.AppSettings["TcpMessageTimeout"]);
       private static int port = int.Parse(ConfigurationManager.AppSettings["TcpPort"]);
       private static IPAddress ipAddress = IPAddress.Parse(ConfigurationManager.AppSettings["TcpIpAddress"]);  

       private static ManualResetEvent connectedSignalEvent = new ManualResetEvent(false);
       private static ManualResetEvent executeFinishedSignalEvent = new ManualResetEvent(false);
       private static bool connected = false;

       private static TcpConnection tcpConnection;
       /// <summary>
       /// The data-received handler writes this, and execute reads it after its wait; execute
       /// clears it before each send.
       /// </summary>
       private static string tcpResponse;

        public static void startConnection()
        {
            Logger.Instance.Info($"WorldlineTcp | Starting new socket listener on {ipAddress.ToString()}:{port}, waiting for POS terminal...");

            tcpConnection = new TcpConnection();
            tcpConnection.OnConnect += new TcpConnection.TcpConnectionEventHandler(Dd_OnConnect);
            tcpConnection.OnDisconnect += new TcpConnection.TcpConnectionEventHandler(Dd_OnDiconnect);
            tcpConnection.OnDataReceived += new TcpConnection.TcpConnectionEventHandler<byte[]>(Dd_OnDataReceived);

            connectedSignalEvent.Reset();
            tcpConnection.Start(ipAddress, port);
        }

        public static void execute(Request request, Response response)
        {
            try
            {
                // When no terminal has connected, or it has disconnected, the method returns
                // without touching response, so IsError keeps whatever value it already had.
                if (!connected)
                {
                    Logger.Instance.Fatal($"WorldlineTcp | Connection offline, aborting message");
                    return;
                }

                if (request == null || response == null)
                {
                    throw new Exception(DORRERIO.ServiceModel.Properties.Resources.szInitializationError);
                }
                Logger.Instance.Debug($"WorldlineTcp | New Message:{request.GetType().Name}");

                // Clearing this before the send means a timeout leaves an empty string to parse
                // instead of the previous reply.
                tcpResponse = ""; 
                executeFinishedSignalEvent.Reset();
                string strRequest = request.ToJSON();
           
                byte[] data = Encoding.ASCII.GetBytes(strRequest);
                Logger.Instance.Debug($"WorldlineTcp | Sending data | {strRequest}");
                tcpConnection.Send(data);
                // The wait ends when a handler signals or after messageTimeout milliseconds. The
                // result is not checked, so a timeout still goes on to parsing.
                executeFinishedSignalEvent.WaitOne(messageTimeout);

                bool parseSuccessful = response.TryParseJSON(tcpResponse);
                response.IsError = !parseSuccessful;
                
            }
            catch (Exception e)
            {
                Logger.Instance.Error($"{DORRERIO.ServiceModel.Properties.Resources.szError}:{e.Message}");
            }
        }

        public static void closeConnection()
        {
            tcpConnection.Stop();
        }



        private static void Dd_OnDataReceived(object sender, TcpConnection connection, byte[] bytes)
        {
            tcpResponse = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
            Logger.Instance.Debug($"WorldlineTcp | Received data | {tcpResponse}");
            executeFinishedSignalEvent.Set();
        }

        private static void Dd_OnConnect(object sender, TcpConnection connection)
        {
            Logger.Instance.Debug($"WorldlineTcp | Socket connected succesfully to remote endpoint:{connection.RemoteEndPoint.ToString()}");
            connected = true;
            connectedSignalEvent.Set();
        }

        private static void Dd_OnDiconnect(object sender, TcpConnection connection)
        {
            Logger.Instance.Debug($"WorldlineTcp | Socket disconnected from remote endpoint:{connection.RemoteEndPoint.ToString()}");
            connected = false;
            // This releases a waiting execute so it does not sit out the full timeout.
            executeFinishedSignalEvent.Set();
        }
    }
}
