/*
 * Board subclass that talks to its hardware over two sockets. A TCP link carries newline-separated
 * text messages both ways, and a UDP link receives datagrams and sends a ping each second. connect
 * opens both and starts three threads whose loops run while connection_status stays CONNECTED;
 * disconnect closes the sockets and sets DISCONNECTED to end them. Each "ned" message from TCP
 * becomes a Unity position offset by the project's acoustic reference point. That position is
 * written to static tracking data shared by all instances and to diverPosition.
 */
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Net;
using UnityEngine;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.Network;
using System.Threading;
using System.Text;
using Ixvavo.Core.Helpers.SRT;

namespace Ixvavo.Core.Models
{
    public partial class IxvavoBoard : ComputerBoard
    {

        //DATA TYPE
        public enum CONNECTION_STATUS
        {
            DISCONNECTED,
            CONNECTING,
            CONNECTED,
            FAILED
        }

        public partial class IxvavoBoardDataTracking
        {
            public DateTime timestamp;
            public Vector3 acoustic_position;
           
            public IxvavoBoardDataTracking()
            {
                // Until a message arrives, getDivyboardDataTracking returns the time this record
                // was created and a zero position.
                timestamp = DateTime.Now ;
                acoustic_position = Vector3.zero ;
            }

            public IxvavoBoardDataTracking(IxvavoBoardDataTracking s)
            {
                this.timestamp = s.timestamp;

                // Both fields are value types, so the copy shares nothing with the source.
                this.acoustic_position = s.acoustic_position; 
               

            }


        }



        //STATIC DATA
        private static IxvavoBoardDataTracking current_divyboard_data_tracking = new IxvavoBoardDataTracking();
        /// <summary>
        /// This lock is separate from ComputerBoard's mutex. It guards the static tracking data
        /// shared by all IxvavoBoard instances.
        /// </summary>
        private static Mutex mutex = new Mutex();

        //INSTANCE DATA
        public string ip;
        public int tcp_port;
        public int udp_port;
        public CONNECTION_STATUS connection_status = CONNECTION_STATUS.DISCONNECTED;
        private TcpClient tcp_commandMessageSocket;
        private UdpClient udp_trackingMessageSocket;



        public IxvavoBoard(string _ip, int _tcpPort, int _udpPort)
        {
            this.ip = _ip;
            this.tcp_port = _tcpPort;
            this.udp_port = _udpPort;
            this.connection_status=CONNECTION_STATUS.DISCONNECTED;
        }

        protected override bool connect(System.Action<string> onBootProgress)
        {
            try
            {
                Debug.Log("connetto a ixvavo board: "+this.ip);

                // A board that is already connected returns at once, without opening sockets or
                // starting a second set of threads. FAILED and DISCONNECTED both allow a new
                // attempt.
                if (this.connection_status == CONNECTION_STATUS.CONNECTED) return true;
                this.connection_status = CONNECTION_STATUS.CONNECTING;

                // SocketHelper returns null when it cannot connect, and that case leaves the
                // status FAILED.
                if ((this.tcp_commandMessageSocket = SocketHelper.connectToHost_TCP(this.ip, this.tcp_port)) == null)
                {
                    Debug.Log("failed...");
                    this.connection_status = CONNECTION_STATUS.FAILED;
                    return false;

                }


                if ((this.udp_trackingMessageSocket = SocketHelper.connectToHost_UDP(this.ip, this.udp_port)) == null)
                {
                    // The TCP socket already opened is closed, so a failed attempt leaves no open
                    // connection; any error on close is ignored.
                    try { this.tcp_commandMessageSocket.Close(); }
                    catch (Exception) { }

                    this.connection_status = CONNECTION_STATUS.FAILED;
                    return false;
                }
             
                // The status must be CONNECTED before the threads start, because each thread loop
                // checks it first and would otherwise exit at once.
                this.connection_status = CONNECTION_STATUS.CONNECTED;
                Thread thread_tcpListener = new Thread(new ThreadStart(task_tcpListener));
                thread_tcpListener.Start();

                Thread thread_udpListener = new Thread(new ThreadStart(task_udpListener));
                thread_udpListener.Start();

                 Thread thread_udpPingSender = new Thread(new ThreadStart(task_udpPingSender));
                thread_udpPingSender.Start();


                return true;
            }
            catch (Exception)
            {
                this.connection_status = CONNECTION_STATUS.FAILED;
                return false;
            }


        }

        protected override void disconnect()
        {
            // Each Close has its own try, so a null or already closed socket does not stop the
            // other one from closing or the status from changing.
            try { this.tcp_commandMessageSocket.Close(); }
            catch (Exception) { }

            try { this.udp_trackingMessageSocket.Close(); }
            catch (Exception) { }

            // DISCONNECTED ends the three loops at their next status check.
            this.connection_status = CONNECTION_STATUS.DISCONNECTED;
            
            Debug.Log("Ixvavo board disconnected");
        }

        public void sendCommandMessage(string message)
        {
            try
            {
                // Nothing is sent unless the board is connected. The text goes out as ASCII
                // exactly as given, with no terminator added, and write errors are swallowed.
                if (this.connection_status == CONNECTION_STATUS.CONNECTED && this.tcp_commandMessageSocket != null)
                {
                    byte[] msg = Encoding.ASCII.GetBytes(message);
                    tcp_commandMessageSocket.GetStream().Write(msg, 0, msg.Length);
                    tcp_commandMessageSocket.GetStream().Flush();
                }
            }
            catch (Exception) { }
        }

        private void task_tcpListener()
        {

            byte[] receive_byte_array = new Byte[1024];
            // The text after the last newline read so far: the start of a message still to come.
            String pending = "";
            while (this.connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    
                    // A single read can hold a partial message or several messages, because TCP
                    // does not keep message boundaries, so the messages are cut at each newline.
                    int count = tcp_commandMessageSocket.GetStream().Read(receive_byte_array, 0, 1024);

                    // A return of 0 means the peer closed the connection. The board is turned off,
                    // so the keep-alive connects it again.
                    if (count <= 0)
                    {
                        turnOFF();
                        break;
                    }

                    // For example, pending "ned:1" plus a read of ".5#2#3\nned:4" splits into
                    // "ned:1.5#2#3" and "ned:4". The first piece is handled and "ned:4" becomes
                    // pending. When the data ends in '\n', the last piece is empty and nothing is
                    // carried over.
                    String[] messages = (pending + System.Text.Encoding.ASCII.GetString(receive_byte_array, 0, count)).Split('\n');
                    pending = messages[messages.Length - 1];
                    // Trim also removes the '\r' left by \r\n line endings.
                    for (int i = 0; i < messages.Length - 1; i++)
                        this.handleTCPMessage(messages[i].Trim());
                }
                catch (Exception)
                {
                    // A read error is logged, and the loop reads again while the status is still
                    // CONNECTED.
                    Debug.Log("ERRORE DURANTE LA LETTURA. FORSE TIMEOUT!");

                }

            }

            Debug.Log("TCP THREAD STOPPED");
        }

        private void task_udpListener()
        {

            while (this.connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    // Receive overwrites from with the sender's address, which is not used
                    // further.
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    while (this.connection_status == CONNECTION_STATUS.CONNECTED && this.udp_trackingMessageSocket != null)
                    {
                        // Receive blocks until a datagram arrives. An exception, such as one from
                        // a closed socket, leaves the inner loop, and the outer loop tries again
                        // while still CONNECTED.
                        byte[] recvBuffer = this.udp_trackingMessageSocket.Receive(ref from);
                        string returnData = Encoding.ASCII.GetString(recvBuffer);
                        this.handleUDPMessage(returnData);
                    }
                }
                catch (Exception) { }
            }

            Debug.Log("UDP THREAD STOPPED");
        }
        
        private void task_udpPingSender()
        {

            while (this.connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    byte[] bytesToSend = Encoding.ASCII.GetBytes("ping");
                    // One "ping" datagram is sent about once a second while the link is CONNECTED.
                    this.udp_trackingMessageSocket.Send(bytesToSend, bytesToSend.Length);
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception) { }
            }

            Debug.Log("UDP THREAD PING SENDER STOPPED");
        }

        private void handleUDPMessage(string message)
        {
         

        }

        private void handleTCPMessage(string message)
        {
            try
            {
                // A message without ':' makes index 1 fail, so the exception is caught and the
                // message dropped. Only the first two ':'-separated parts are used.
                string header = message.Split(':')[0];
                string data = message.Split(':')[1];

                // The header match ignores case, so "NED" is accepted as well; other headers are
                // ignored.
                if (String.Compare(header, "ned", true) == 0)
                {
                    Debug.Log("ricevuto seatrac: " + data);

                    // The board sends decimal points, so the values are read with the invariant
                    // culture whatever the device locale.
                    float space_north = float.Parse(data.Split('#')[0], CultureInfo.InvariantCulture);
                    // The data is north#east#depth; for example, "1.5#2#3" gives north 1.5, east 2
                    // and depth 3. A missing or non-numeric field throws, and the whole message is
                    // dropped.
                    float space_east = float.Parse(data.Split('#')[1], CultureInfo.InvariantCulture);
                    float space_depth = float.Parse(data.Split('#')[2], CultureInfo.InvariantCulture);

                    // This takes IxvavoBoard's own mutex. The diverPosition setter below then
                    // takes ComputerBoard's, so here the two are always acquired in that order.
                    mutex.WaitOne();
                    current_divyboard_data_tracking.timestamp = DateTime.Now;
                    // ned2unity converts the north, east, depth vector with a zero origin, and the
                    // acoustic reference point is added afterwards, so the stored position is
                    // offset by that point in Unity space.
                    current_divyboard_data_tracking.acoustic_position = GeoConverterHelper.ned2unity(new Vector3(space_north, space_east, space_depth), Vector3.zero);
                    current_divyboard_data_tracking.acoustic_position += Managers.projectManager.AcousticReferencePoint;
                    diverPosition=current_divyboard_data_tracking.acoustic_position;
                    // Of the base record, only the timestamp is set directly here; its GPS
                    // coordinate and quality keep their previous values.
                    computerBoardData.timestamp = current_divyboard_data_tracking.timestamp;
                    mutex.ReleaseMutex();



                }



            }
            catch(Exception)
            {

            }
        }




        //STATIC METHOD

        public static IxvavoBoardDataTracking getDivyboardDataTracking()
        {
            mutex.WaitOne();
            // The copy is taken under the same lock that handleTCPMessage holds while writing.
            IxvavoBoardDataTracking res = new IxvavoBoardDataTracking(current_divyboard_data_tracking);
            mutex.ReleaseMutex();
            return res;
        }
    }
}
