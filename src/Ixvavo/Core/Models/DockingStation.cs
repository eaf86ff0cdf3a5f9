/*
 * Drives a docking station over two channels. connect opens a TCP command socket, sends the start
 * command, marks the station CONNECTED and starts a thread that listens for comma-separated
 * position sentences on a UDP port. That thread creates and owns the UDP socket, and its loop runs
 * only while connection_status stays CONNECTED. Commands travel as small binary frames with XOR
 * checksums. disconnect sends the stop command and closes both sockets, skipping any step that
 * throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.Network;
using Ixvavo.Core.Helpers.SRT;
using UnityEngine;

namespace Ixvavo.Core.Models
{
    public class DockingStation : ComputerBoard
    {
        public string ip;
        public int tcp_port;
        public int udp_port;

        private TcpClient tcp_commandMessageSocket = null;
        private Socket udp_trackingMessageSocket = null;

        public CONNECTION_STATUS connection_status = CONNECTION_STATUS.DISCONNECTED;

        public enum CONNECTION_STATUS
        {
            DISCONNECTED,
            CONNECTING,
            CONNECTED,
            FAILED
        }

        public DockingStation(string _ip, int _tcpPort, int _udpPort)
        {
            ip = _ip;
            tcp_port = _tcpPort;
            udp_port = _udpPort;
            connection_status = CONNECTION_STATUS.DISCONNECTED;
        }

        protected override bool connect(Action<string> onBootProgress)
        {
            try
            {
                // A second call while already connected returns true and opens no second socket or
                // thread.
                if (connection_status == CONNECTION_STATUS.CONNECTED)
                    return true;

                // Connecting to docking station.
                connection_status = CONNECTION_STATUS.CONNECTING;

                Debug.Log("Try to connect...");
                tcp_commandMessageSocket = SocketHelper.connectToHost_TCP(ip, tcp_port);
                // A null socket means the TCP connection failed. The status becomes FAILED and no
                // listener thread starts.
                if (tcp_commandMessageSocket == null)
                {
                    DebugLogHelper.printLog("[IXVAVO-GARBERO]", "Failed to connect to docking station", DebugLogHelper.LOG_TYPE.ERROR);
                    connection_status = CONNECTION_STATUS.FAILED;

                    return false;
                }

                // startService writes to the TCP socket, so it must follow a successful
                // connection. If it throws, the catch leaves the status FAILED instead of
                // CONNECTED.
                startService();
                connection_status = CONNECTION_STATUS.CONNECTED;

                // Avvio il thread che resterà in ascolto dei messaggi NMEA.
                Thread udpListenerThread_UDP = new Thread(task_udpListener_NMEAChannel);
                // The thread starts only after CONNECTED is set, because its receive loop runs
                // only while that status holds.
                udpListenerThread_UDP.Start();

                return true;
            }
            catch (Exception e)
            {
                DebugLogHelper.printLog("[IXVAVO-GARBERO]", "Failed to connect to docking station, WHAT:" + e, DebugLogHelper.LOG_TYPE.ERROR);
                connection_status = CONNECTION_STATUS.FAILED;
                return false;
            }
        }

        protected override void disconnect()
        {
            try
            {
                stopService();
            }
            catch (Exception) { }

            try
            {
                tcp_commandMessageSocket.Close();
            }
            catch (Exception) { }

            // The UDP socket stays null until the listener thread creates it. Closing it earlier
            // throws, and the empty catch ignores that.
            try
            {
                udp_trackingMessageSocket.Close();
            }
            catch (Exception) { }

            // The status changes last, after the stop command and the closes have been tried.
            connection_status = CONNECTION_STATUS.DISCONNECTED;
        }

        public void startService()
        {
            // The command value becomes the first payload byte of the frame. Here it is 0.
            sendCommandMessage(0);
        }
        public void stopService()
        {
            // Same frame as startService, with 1 as the first payload byte.
            sendCommandMessage(1);
        }
        
        /// <summary>
        /// Builds a frame and writes it to the TCP stream. Bytes 0-1 are fixed. Byte 2 packs PROTO
        /// into the high nibble and TX_RX into the low nibble. Byte 3 holds the low nibble of VER.
        /// Byte 4 is zero and byte 5 is the payload length ST. Byte 6 is the XOR of bytes 0-5. Then
        /// come ST payload bytes, followed by their XOR. Throws if the TCP socket is null.
        /// </summary>
        private void sendCommandMessage(int command)
        {
            uint frameDataLength = 0;
            byte[] bdata = new byte[263];
            //Crea la stringa di dati vera e propria
            byte[] adata_str = new byte[255];

            adata_str[0] = Convert.ToByte(command);
            adata_str[1] = Convert.ToByte(00);

            //Effettua il calcolo del checksum
            int adr = 0;
            byte sum = 0;

            byte TX_RX = 0x00;
            byte PROTO = 0x00;
            byte VER = 0x01;  //IMPORTANTISSIMO DILIMITATORE VERSIONE
            byte ST = 0x02;   //DILIMITATORE GRANDEZZA STRINGA

            bdata[0] = 0xFA;
            bdata[1] = 0xAF;

            int tmp;
            tmp = (PROTO << 4) | (TX_RX);
            bdata[2] = (byte)tmp;
            tmp = (0x00) | (VER & 0x0F);
            bdata[3] = (byte)tmp;

            bdata[4] = 0x00;
            bdata[5] = ST;

            for (adr = 0; adr < 6; adr++)
                sum ^= bdata[adr];
            bdata[6] = sum;

            //Calcola il checksum
            sum = 0x00;

            //Trasferisce la stringa di dati nell'array di byte frame
            for (adr = 0; adr < ST; adr++)
            {
                bdata[7 + adr] = adata_str[adr];
                sum ^= adata_str[adr];
            }
            bdata[7 + ST] = sum;
            // Only 8 + ST = 10 bytes of the 263-byte buffer are sent. For command 1 the header XOR
            // is 0xFA^0xAF^0x00^0x01^0x00^0x02 = 0x56 and the payload 1,0 XORs to 0x01. The frame
            // is FA AF 00 01 00 02 56 01 00 01.
            frameDataLength = (uint)(8 + ST);


            NetworkStream stream = tcp_commandMessageSocket.GetStream();
            stream.Write(bdata, 0, (int)frameDataLength);
        }

        private void task_udpListener_NMEAChannel()
        {
            Debug.Log("Thread udp partito");
            
            int receiveBufferSize = 1024;

            udp_trackingMessageSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Binding to IPAddress.Any on udp_port accepts datagrams from any sender to that port.
            // ReceiveFrom overwrites seaModemEndpoint with each sender's address.
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, udp_port);

            EndPoint seaModemEndpoint = endPoint;
            try
            {
                udp_trackingMessageSocket.Bind(seaModemEndpoint);
            }
            catch (Exception e)
            {
                // The port is taken: the station is turned off, so the keep-alive tries again.
                DebugLogHelper.printLog("[IXVAVO-GARBERO]", "Cannot listen on the docking station port, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                turnOFF();
                return;
            }
            // A disconnect that came before this socket existed could not close it.
            if (connection_status != CONNECTION_STATUS.CONNECTED) udp_trackingMessageSocket.Close();

            while (connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    byte[] data = new byte[receiveBufferSize];
                    // Blocks until a datagram arrives. Closing the socket in disconnect makes this
                    // call throw. The catch logs it, and the loop test then sees the changed
                    // status and ends.
                    int bytesRead = udp_trackingMessageSocket.ReceiveFrom(data, receiveBufferSize, 0, ref seaModemEndpoint);

                    // Datagrams shorter than 4 bytes are dropped without parsing.
                    if (bytesRead < 4)
                    {
                        continue;
                    }

                    string rawMessage = "";
                    // Each byte becomes the char with the same numeric value, so bytes above 127
                    // turn into Latin-1 range characters rather than failing.
                    for (int j = 0; j < bytesRead; j++)
                    {
                        // in 'data' restano i bit del pacchetto .... converto in codice ascii
                        int ascii_char = Convert.ToInt32(data[j]);
                        rawMessage += Convert.ToChar(ascii_char).ToString();
                    }

                    DebugLogHelper.printLog("[IXVAVO-GARBERO]", "RECEIVED FROM DOCKING STATION: " + rawMessage, DebugLogHelper.LOG_TYPE.INFO);

                    // Fields are taken by position: 2 latitude, 4 longitude, 6 altitude and 14
                    // water temperature. A datagram with fewer than 15 comma fields throws at the
                    // index access. The catch logs it and the loop waits for the next datagram.
                    string[] gprmc_sentance = rawMessage.Split(',');

                    Debug.Log("LATITUDE: " + gprmc_sentance[2]);
                    Debug.Log("LONGITUDE: " + gprmc_sentance[4]);
                    Debug.Log("ALTITUDE: " + gprmc_sentance[6]);
                    Debug.Log("WATERTEMP: " + gprmc_sentance[14]);

                    // The sentence has decimal points, so it is read with the invariant culture
                    // whatever the device locale.
                    double latitude = double.Parse(gprmc_sentance[2], CultureInfo.InvariantCulture);
                    double longitude = double.Parse(gprmc_sentance[4], CultureInfo.InvariantCulture);
                    float altitude = float.Parse(gprmc_sentance[6], CultureInfo.InvariantCulture);
                    float watertemp = float.Parse(gprmc_sentance[14], CultureInfo.InvariantCulture);

                    GPSCoordinate coordinate = new GPSCoordinate(latitude, longitude, altitude);
                    // The world reference point is passed by ref, so this call can change that
                    // shared value. The converted position becomes diverPosition.
                    diverPosition = GeoConverterHelper.gps2unity(coordinate, ref Managers.environmentManager.worldUnityReferencePoint);
                    computerBoardData.waterTemperature = watertemp;
                }
                catch (Exception e)
                {
                    DebugLogHelper.printLog("[IXVAVO-GARBERO]", "ERROR DURING PARSE DOCKING STATION DATA, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
                }
            }
        }
    }
}
