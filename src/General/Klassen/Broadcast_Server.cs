/*
 * Listens for UDP datagrams on port 4400 on a background thread and sends this host's IPv4 address
 * as a UDP broadcast to port 4000. Received text is decoded as UTF-16 into IPServer and then the
 * Received event is raised, so handlers run on the receive thread and read IPServer there. Close
 * stops the loop by closing the socket, which makes the blocking Receive throw.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace eFÜ.General.Klassen
{
    public class Broadcast_Server
    {
        private UdpClient udpClient;
        //Variablen Server
        private Thread UDPThread;
        public string IPServer = "";
        /// <summary>
        /// Cleared by Close or by any receive failure; once false, the loop exits and does not
        /// restart.
        /// </summary>
        private bool running = true;
        public event ServerReceived Received;

        public delegate void ServerReceived();
        #region New / Close

        /// <summary>
        /// The flag argument is not read; this overload binds port 4400 and starts the listener,
        /// while the parameterless one leaves the socket null.
        /// </summary>
        public Broadcast_Server(bool b)
        {
            try
            {
                udpClient = new UdpClient(4400);
                UDPThread = new Thread(StartUDPServer);
                UDPThread.Start();
            }
            catch
            {
                throw;
            }
        }

        public Broadcast_Server()
        {
        }

        public void Close()
        {
            running = false;
            // Closing the socket unblocks a pending Receive with an exception, which the loop
            // catches and then exits.
            udpClient.Client.Close();
        }

        #endregion New / Close

        #region EReceived

        private void EReceived()
        {
            if (Received != null)
            {
                Received();
            }
        }

        #endregion EReceived

        #region UDP (SERVER)

        public void StartUDPServer()
        {
            while (running)
            {
                try
                {
                    // Emptied before each blocking receive, so a reader between messages sees an
                    // empty string rather than the previous address.
                    IPServer = string.Empty;
                    var remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 4400);
                    var receivedBytes = udpClient.Receive(ref remoteIpEndPoint);
                    // Decoded as UTF-16 to match the encoding that SendLocalIP uses.
                    IPServer = Encoding.Unicode.GetString(receivedBytes);
                    EReceived();
                }
                catch
                {
                    running = false;
                }
            }
        }

        #endregion UDP (SERVER)

        #region SendLocalIP

        public void SendLocalIP()
        {
            // Takes the first IPv4 address of the host name; First throws
            // InvalidOperationException if none exists.
            var sendbuf = Encoding.Unicode.GetBytes(Dns.GetHostAddresses(Dns.GetHostName())
                .First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString());

            // Broadcast
            var udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            var iep = new IPEndPoint(IPAddress.Broadcast, 4000);
            // Without the broadcast option, sending to the broadcast address fails with a
            // SocketException.
            udpSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            udpSocket.SendTo(sendbuf, iep);
            udpSocket.Close();
        }
        #endregion SendLocalIP
    }
}
