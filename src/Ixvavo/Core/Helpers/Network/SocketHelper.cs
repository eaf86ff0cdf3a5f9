using System;
using System.Net.Sockets;
using Ixvavo.Core.Helpers.Misc;

namespace Ixvavo.Core.Helpers.Network
{
    /// <summary>
    /// Client sockets towards the computer boards. Each method returns null when the host cannot
    /// be reached.
    /// </summary>
    public class SocketHelper
    {
        /// <summary>
        /// Milliseconds a TCP connection attempt may take before the host counts as unreachable.
        /// </summary>
        public static int CONNECT_TIMEOUT_MS = 3000;

        public static TcpClient connectToHost_TCP(string ip, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                IAsyncResult result = client.BeginConnect(ip, port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
                {
                    DebugLogHelper.printLog("IXVAVO-SOCKET", "TCP connection timeout: " + ip + ":" + port, DebugLogHelper.LOG_TYPE.ERROR);
                    client.Close();
                    return null;
                }
                client.EndConnect(result);
                return client;
            }
            catch (Exception ex)
            {
                DebugLogHelper.printLog("IXVAVO-SOCKET", "Cannot connect TCP to " + ip + ":" + port + ", WHAT: " + ex.Message, DebugLogHelper.LOG_TYPE.ERROR);
                client.Close();
                return null;
            }
        }

        /// <summary>
        /// The client is connected to ip:port, so Send needs no endpoint and Receive gets only that
        /// host's datagrams.
        /// </summary>
        public static UdpClient connectToHost_UDP(string ip, int port)
        {
            UdpClient client = new UdpClient();
            try
            {
                client.Connect(ip, port);
                return client;
            }
            catch (Exception ex)
            {
                DebugLogHelper.printLog("IXVAVO-SOCKET", "Cannot connect UDP to " + ip + ":" + port + ", WHAT: " + ex.Message, DebugLogHelper.LOG_TYPE.ERROR);
                client.Close();
                return null;
            }
        }
    }
}
