using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DORRERIO.ServiceModel.Terminals.common_model.Request
{
    /// <summary>
    /// Listens for the payment terminal and holds its one connection. Events are raised on the
    /// listener's own thread.
    /// </summary>
    public class TcpConnection
    {
        public delegate void TcpConnectionEventHandler(object sender, TcpConnection connection);

        public delegate void TcpConnectionEventHandler<T>(object sender, TcpConnection connection, T data);

        public event TcpConnectionEventHandler OnConnect;

        public event TcpConnectionEventHandler OnDisconnect;

        public event TcpConnectionEventHandler<byte[]> OnDataReceived;

        private TcpListener listener;
        private Socket socket;

        /// <summary>
        /// The terminal's end point, kept after it disconnects.
        /// </summary>
        public EndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// Starts listening and returns at once; terminals are accepted one after another.
        /// </summary>
        public void Start(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Send(byte[] data)
        {
            socket.Send(data);
        }

        public void Stop()
        {
            listener.Stop();
            if (socket != null) socket.Close();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    socket = listener.AcceptSocket();
                    RemoteEndPoint = socket.RemoteEndPoint;
                    OnConnect?.Invoke(this, this);
                    Receive();
                    OnDisconnect?.Invoke(this, this);
                }
            }
            // Stop ends the wait for a terminal with one of these.
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void Receive()
        {
            var buffer = new byte[65536];
            try
            {
                int read;
                while ((read = socket.Receive(buffer)) > 0)
                {
                    var data = new byte[read];
                    Array.Copy(buffer, data, read);
                    OnDataReceived?.Invoke(this, this, data);
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            socket.Close();
        }
    }
}
