/*
 * Wraps one IPv4 UDP socket that acts as either a bound server or an unbound client, and must be
 * set up with Server or Client before Receive or Send is called, since both use _socket. Receive
 * polls without waiting: it returns 0 when nothing is queued, and otherwise reads one datagram and
 * records its sender as the target for later sends. Send always goes to that target, so a server
 * replies to whichever peer it heard from last, while a client sends to the endpoint given to
 * Client.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
namespace NWNetwork
{
    public class NWSocket
    {
        public Socket _socket;

        const int bufSize = 8 * 1024;
        private State state = new State();
        private AsyncCallback recv = null;
        public Log logCB;
        /// <summary>
        /// Reused by every ReceiveFrom call, which overwrites it with each datagram's sender.
        /// </summary>
        private EndPoint epFrom = new IPEndPoint(IPAddress.Any, 0);
        private EndPoint epTo = new IPEndPoint(IPAddress.Any, 0);

        private bool isServer;

        public NWSocket()
        {
            logCB = (t) => Console.WriteLine(t);
        }

        public void Server(string address, int port, bool blocking = true)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // ReuseAddress lets another socket bind the same port.
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _socket.Bind(new IPEndPoint(IPAddress.Parse(address), port));
            _socket.Blocking = blocking;
            isServer = true;
        }

        public void Client(string address, int port, bool blocking = true)
        {

            // ブロック
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _socket.Blocking = blocking;

            // The client socket is not bound here; the first SendTo binds it to an ephemeral local
            // port.
            epTo = new IPEndPoint(IPAddress.Parse(address), port);
            isServer = false;
        }

        public static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            // Returns the first IPv4 entry in the host's address list order.
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        ~NWSocket()
        {
            if (_socket != null)
                _socket.Close();
        }

        public int Receive(byte[] buffer, ref EndPoint epFrom2)
        {
            // Checking Available first keeps the call from waiting even on a blocking socket.
            if (_socket.Available == 0)
            {
                return 0;
            }
            int bytes = _socket.ReceiveFrom(buffer, ref epFrom);
            logCB("Receive from : " + epFrom);
            // Replies now go to the last sender.
            epTo = epFrom;
            epFrom2 = epFrom;

            return bytes;
        }

        public int Send(byte[] data)
        {
            return _socket.SendTo(data, epTo);
        }

        public class State
        {
            public byte[] buffer = new byte[bufSize];
        }

        public delegate void Log(string t);
    }
}
