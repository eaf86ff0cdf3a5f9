/*
 * Talks to a modem over a TCP command channel and a UDP data channel. connect opens both sockets
 * and starts three threads. The TCP thread turns text notices into the GPS fix and position flags
 * of seamodem_status. The UDP thread parses records into computerBoardData and diverPosition under
 * the base class mutex. The third thread sends a PING over UDP every second. All three loop while
 * connection_status is CONNECTED, so disconnect ends them by changing that status and closing the
 * sockets. With DEBUG_VERSION false, connect also sends the start command and blocks until a GPS
 * fix, and disconnect sends the stop command.
 */
using Ixvavo.Core.Helpers.Network;
using Ixvavo.Core.Helpers.SRT;
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Threading = System.Threading;

namespace Ixvavo.Core.Models
{
    public class SeaModemV2 : ComputerBoard
    {
        /// <summary>
        /// Every protocol message is ASCII text ending in '!'. Requests to the modem start with
        /// CMD_REQ# and notices from the modem start with CMD_INFO#.
        /// </summary>
        public static readonly string PROTOCOL_MESSAGE_START_SYSTEM = "CMD_REQ#START_SYSTEM*!";
        public static readonly string PROTOCOL_MESSAGE_STOP_SYSTEM = "CMD_REQ#STOP_SYSTEM*!";
        public static readonly string PROTOCOL_MESSAGE_PING = "CMD_REQ#PING*!";
        public static readonly string PROTOCOL_MESSAGE_HELP_START_REQUEST = "CMD_REQ#HELP*1!";
        public static readonly string PROTOCOL_MESSAGE_HELP_STOP_REQUEST = "CMD_REQ#HELP*0!";

        /// <summary>
        /// These notices arrive over TCP. handleTCPMessage matches each one against the whole
        /// trimmed message.
        /// </summary>
        public static readonly string PROTOCOL_MESSAGE_GPS_FIXING = "CMD_INFO#GPS_FIXING*!";
        public static readonly string PROTOCOL_MESSAGE_GPS_FIXED = "CMD_INFO#GPS_FIXED*!";
        public static readonly string PROTOCOL_MESSAGE_POSITION_TRASMIT = "CMD_INFO#POSITION_TRANSMIT*!";
        public static readonly string PROTOCOL_MESSAGE_POSITION_REQUEST = "CMD_INFO#POSITION_REQUEST*!";

        public string ip;
        public int tcp_port;
        public int udp_port;

        private TcpClient tcp_commandMessageSocket = null;
        private UdpClient udp_trackingMessageSocket = null;

        public CONNECTION_STATUS connection_status = CONNECTION_STATUS.DISCONNECTED;
        private SeaModemStatus seamodem_status;

        /// <summary>
        /// Set at each connect and called for every boot step. A null callback throws at its first
        /// call, and the catch in connect turns that into FAILED.
        /// </summary>
        private Action<string> onBootProgressStatus = null;

        /// <summary>
        /// counter, randomQuality and random serve only getRandomAcousticQuality.
        /// </summary>
        private int counter = 0;
        private ACOUSTIC_SIGNAL_QUALITY randomQuality;
        private System.Random random = new System.Random();

        /// <summary>
        /// Defaults to true. In that case connect neither sends START_SYSTEM nor waits for a GPS
        /// fix, and disconnect sends no STOP_SYSTEM.
        /// </summary>
        public bool DEBUG_VERSION = true;

        public enum CONNECTION_STATUS
        {
            DISCONNECTED,
            CONNECTING,
            CONNECTED,
            FAILED
        }

        public enum MODEM_GPS_FIX_STATUS
        {
            NONE,
            FIXING,
            FIXED
        }

        /// <summary>
        /// Written by the TCP listener thread and polled by the GPS wait loop in connect.
        /// </summary>
        public class SeaModemStatus
        {
            public MODEM_GPS_FIX_STATUS modem_gps_fix_status;
            public bool positionRequest;
            public bool positionTransmit;

            public SeaModemStatus()
            {
                modem_gps_fix_status = MODEM_GPS_FIX_STATUS.NONE;
                positionRequest = false;
                positionTransmit = false;
            }
        }

        /// <summary>
        /// Each instance starts with a fresh status: fix NONE and both position flags false.
        /// </summary>
        public SeaModemV2(string _ip, int _tcpPort, int _udpPort)
        {
            ip = _ip;
            tcp_port = _tcpPort;
            udp_port = _udpPort;
            connection_status = CONNECTION_STATUS.DISCONNECTED;
            this.seamodem_status = new SeaModemStatus();
        }

        protected override bool connect(Action<string> onBootProgress)
        {
            try
            {
                // A call while already connected returns true without reporting progress or
                // starting more threads.
                if (connection_status == CONNECTION_STATUS.CONNECTED)
                    return true;

                onBootProgressStatus = onBootProgress;

                // Connecting to seamodem.
                connection_status = CONNECTION_STATUS.CONNECTING;
                // The progress keys come in this order: "modem_connecting", then a failure key or
                // "modem_connected", then, when not DEBUG_VERSION, "gps_fixing" once per second
                // while fixing and finally "gps_fixed".
                onBootProgressStatus("modem_connecting");
                if ((tcp_commandMessageSocket = SocketHelper.connectToHost_TCP(ip, tcp_port)) == null)
                {
                    connection_status = CONNECTION_STATUS.FAILED;
                    onBootProgressStatus("modem_wifi_tcp_connection_failed");

                    return false;
                }

                // If UDP fails, the already open TCP socket is closed before returning false, so
                // no half-open connection is kept.
                if ((udp_trackingMessageSocket = SocketHelper.connectToHost_UDP(ip, udp_port)) == null)
                {
                    try {
                        tcp_commandMessageSocket.Close();
                    }
                    catch (Exception) {}
                    connection_status = CONNECTION_STATUS.FAILED;
                    onBootProgressStatus("modem_wifi_udp_connection_failed");
                    return false;
                }
                // CONNECTED must be set before sendCommandMessage and the threads start, because
                // all of them check it.
                connection_status = CONNECTION_STATUS.CONNECTED;
                onBootProgressStatus("modem_connected");

                // Invio i parametri di configurazione del SeaModem.
                sendModemConfiguration();
                
                if(DEBUG_VERSION == false){
                    // Starting SeaModemServer.
                    sendCommandMessage(PROTOCOL_MESSAGE_START_SYSTEM);
                }
                

                // Avvio il thread che resterà in ascolto dei messaggi TCP, di comando.
                Thread tcpListenerThread = new Thread(task_tcpListener);
                // The TCP listener must be running before the GPS wait below, since only it can
                // set the fix status to FIXED.
                tcpListenerThread.Start();

                // Avvio il thread che resterà in ascolto dei messaggi UDP, dedicati ai dati.
                Thread udpListenerThread = new Thread(task_udpListener);
                udpListenerThread.Start();

                // Avvio il thread che invierà periodicamente il pacchetto udp di PING
                Thread udpPingThread = new Thread(task_udpPingSender);
                udpPingThread.Start();

                if (DEBUG_VERSION == false)
                {

                    // Attendo che il modem completi il fix GPS
                    while (seamodem_status.modem_gps_fix_status != MODEM_GPS_FIX_STATUS.FIXED && connection_status == CONNECTION_STATUS.CONNECTED)
                    {
                        if (seamodem_status.modem_gps_fix_status == MODEM_GPS_FIX_STATUS.FIXING)
                            onBootProgressStatus("gps_fixing");
                        Thread.Sleep(1000);
                    }

                    // The wait also ends when the modem closes the connection: that is no fix.
                    if (connection_status != CONNECTION_STATUS.CONNECTED) return false;
                    onBootProgressStatus("gps_fixed");
                }

                return true;
            }
            catch (Exception)
            {
                // FAILED also ends any thread already started above, because their loops require
                // CONNECTED.
                connection_status = CONNECTION_STATUS.FAILED;
                return false;
            }
        }

        protected override void disconnect()
        {
            try
            {
                // STOP_SYSTEM goes out while the status is still CONNECTED, as sendCommandMessage
                // requires. The status changes only at the end of this method.
                if (DEBUG_VERSION == false){
                    // Stopping SeaModemServer.
                    sendCommandMessage(PROTOCOL_MESSAGE_STOP_SYSTEM);
                }
                    

                // Closing the stream and the client makes the listener's blocked Read fail. Its
                // loop then ends once the status below is no longer CONNECTED.
                tcp_commandMessageSocket.GetStream().Close();
                tcp_commandMessageSocket.Close();
            }
            catch (Exception exp)
            {
                Debug.Log(exp.ToString());
            }

            try
            {
                udp_trackingMessageSocket.Close();
            }
            catch (Exception exp)
            {
                Debug.Log(exp.ToString());
            }

            connection_status = CONNECTION_STATUS.DISCONNECTED;
            // Resetting the fix makes the next connect with DEBUG_VERSION false wait for a new
            // GPS_FIXED notice.
            seamodem_status.modem_gps_fix_status = MODEM_GPS_FIX_STATUS.NONE;
        }

        /// <summary>
        /// Sends the message as ASCII bytes and flushes. Nothing is sent unless the status is
        /// CONNECTED and the socket exists. Write errors are swallowed, so the caller is never told
        /// whether the message went out.
        /// </summary>
        public void sendCommandMessage(string message)
        {
            try{
                if (connection_status == CONNECTION_STATUS.CONNECTED && tcp_commandMessageSocket != null)
                {
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
                    tcp_commandMessageSocket.GetStream().Write(data, 0, data.Length);
                    tcp_commandMessageSocket.GetStream().Flush();
                }
            }catch(Exception){

            }

        }


        /**
         * Task: Gestumento ricezione messaggi TCP dal modem.
         */
        private void task_tcpListener()
        {
            // One buffer is reused for every read, so bytes from an earlier, longer message stay
            // past the current length.
            byte[] receiveBuffer = new byte[1024];

            while (connection_status == CONNECTION_STATUS.CONNECTED)
            {
                // Any exception from a read or from handling is swallowed, and the loop rechecks
                // connection_status. That status check is the only way the loop ends other than a
                // zero-length read.
                try
                {
                    int MessageSize = tcp_commandMessageSocket.GetStream().Read(receiveBuffer, 0, 1024);
                    // A read of 0 means the peer closed the stream. The modem is turned off, so
                    // the keep-alive connects it again.
                    if (MessageSize <= 0)
                    {
                        turnOFF();
                        break;
                    }

                    // ASCII gives one char per byte. Decoding the whole buffer and then cutting it
                    // to MessageSize drops the stale bytes from earlier reads.
                    string message = System.Text.Encoding.ASCII.GetString(receiveBuffer);
                    message = message.Substring(0, MessageSize);
                    Debug.Log("Ricevuto: " + message);

                    // Trimming removes surrounding whitespace and line ends, so the exact
                    // comparisons in handleTCPMessage can match.
                    message = message.Trim();
                    handleTCPMessage(message);

                }
                catch (Exception)
                {
                    
                }
            }
        }


        /**
         * Task: Gestisce la ricezione dei messaggi UDP relativi al Tracking
         */
        private void task_udpListener()
        {
            while (connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    // Configuro il connectionPoint da cui aspetterò la ricezione del messaggio udp
                    IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);

                    //Attendo in ricezione del pacchetto. Il thread sarà in wait fino alla ricezione.
                    byte[] receiveBuffer;
                    // The inner loop also stops if the socket is null. An exception from Receive
                    // drops back to the outer loop, which keeps retrying while the status is
                    // CONNECTED.
                    while (connection_status == CONNECTION_STATUS.CONNECTED && udp_trackingMessageSocket != null)
                    {
                        // Blocks until one datagram arrives. One datagram can carry several
                        // records, each ending in '!'.
                        receiveBuffer = udp_trackingMessageSocket.Receive(ref endPoint);
                        string message = System.Text.Encoding.ASCII.GetString(receiveBuffer);
                        handleUDPMessage(message);
                    }
                    
                }
                catch (Exception)
                {
                    
                }
            }
        }


        /**
         * Task: Gestisce l'invio periodico del messaggio PING per capire se il modem è in grado di rispondere
         */
        private void task_udpPingSender()
        {
            while (connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    // The PING goes over the UDP data socket, not over the TCP command channel.
                    byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(PROTOCOL_MESSAGE_PING);
                    udp_trackingMessageSocket.Send(bytesToSend, bytesToSend.Length);
                    Thread.Sleep(1000); // Mando $PING ogni secondo
                }
                catch (Exception)
                {
                    
                }
            }
        }

        private void handleUDPMessage(string message)
        {
            try
            {
                // Newlines become spaces. float.Parse accepts leading and trailing spaces by
                // default, so a record that follows a newline still parses.
                message = message.Replace('\n', ' ');
                string[] messages = message.Split('!');

                for (int i=0; i < messages.Length; i++)
                {
                    // Empty pieces, such as the one after a final '!', are skipped. A trailing
                    // piece that holds only whitespace fails to parse, which ends the loop through
                    // the catch after every earlier record is stored.
                    if (String.IsNullOrEmpty(messages[i])){ continue; }

                    // A record has 9 '#'-separated fields: x, y, z, four ranges, water temperature
                    // and battery. Example: "1#2#3#-1#5#6#7#18.5#80!". Its decimal points are read
                    // with the invariant culture whatever the device locale.
                    string[] inMessage = messages[i].Split('#');
                    // All fields are parsed before the mutex is taken, so a malformed record
                    // throws without touching shared data. A record with fewer than 9 fields
                    // throws IndexOutOfRange. Either failure also skips the remaining records of
                    // this datagram.
                    float x = float.Parse(inMessage[0], CultureInfo.InvariantCulture);
                    float y = float.Parse(inMessage[1], CultureInfo.InvariantCulture);
                    float z = float.Parse(inMessage[2], CultureInfo.InvariantCulture);
                    float range1 = float.Parse(inMessage[3], CultureInfo.InvariantCulture);
                    float range2 = float.Parse(inMessage[4], CultureInfo.InvariantCulture);
                    float range3 = float.Parse(inMessage[5], CultureInfo.InvariantCulture);
                    float range4 = float.Parse(inMessage[6], CultureInfo.InvariantCulture);
                    float wt = float.Parse(inMessage[7], CultureInfo.InvariantCulture);
                    int battery = int.Parse(inMessage[8]);

                    // A single timestamp covers the record's data and all four of its ranges.
                    DateTime curTime = DateTime.Now;

                    // Applico queste modifiche in maniera thread safe.
                    mutex.WaitOne();
                    try
                    {
                        computerBoardData.timestamp = curTime;
                        computerBoardData.waterTemperature = wt;
                        computerBoardData.batteryLevel = battery;
                        // With the example's ranges -1, 5, 6 and 7, three beacons count as heard,
                        // which gives MEDIUM.
                        computerBoardData.acousticSignalQuality = checkAcousticQualitySignal(range1, range2, range3, range4);

                        // Salvo i range
                        Range r1 = new Range(curTime, "1", range1);
                        computerBoardData.AddRange(r1);
                        Range r2 = new Range(curTime, "2", range2);
                        computerBoardData.AddRange(r2);
                        Range r3 = new Range(curTime, "3", range3);
                        computerBoardData.AddRange(r3);
                        Range r4 = new Range(curTime, "4", range4);
                        computerBoardData.AddRange(r4);

                        // x, y and z are converted with a zero origin and then shifted by the
                        // project's acoustic reference point.
                        computerBoardData.unityPosition = GeoConverterHelper.ned2unity(new Vector3(x, y, z), Vector3.zero);
                        computerBoardData.unityPosition += Managers.projectManager.AcousticReferencePoint;

                        // gpsCoordinate is updated only when a world reference point is set.
                        // Otherwise it keeps its previous value.
                        if (Managers.environmentManager.worldUnityReferencePoint.world_reference_point != null)
                            computerBoardData.gpsCoordinate = GeoConverterHelper.unity2gps(computerBoardData.unityPosition, Managers.environmentManager.worldUnityReferencePoint);

                        diverPosition = computerBoardData.unityPosition;
                    }
                    finally
                    {
                        // Release the mutex, also when a step above throws.
                        mutex.ReleaseMutex();
                    }
                }

            }
            catch (Exception e)
            {
                Debug.Log("Eccezione: " + e);
            }
        }


        /// <summary>
        /// Each comparison ignores case and tests the whole message. Text that matches no constant
        /// changes nothing. The position flags are only ever set to true here, never cleared.
        /// </summary>
        private void handleTCPMessage(string message)
        {
            try
            {
                if (String.Compare(message, PROTOCOL_MESSAGE_GPS_FIXING, true) == 0)
                {
                    seamodem_status.modem_gps_fix_status = MODEM_GPS_FIX_STATUS.FIXING;
                }

                if (String.Compare(message, PROTOCOL_MESSAGE_GPS_FIXED, true) == 0)
                {
                    seamodem_status.modem_gps_fix_status = MODEM_GPS_FIX_STATUS.FIXED;
                }

                if (String.Compare(message, PROTOCOL_MESSAGE_POSITION_REQUEST, true) == 0)
                {
                    seamodem_status.positionRequest = true;
                }

                if (String.Compare(message, PROTOCOL_MESSAGE_POSITION_TRASMIT, true) == 0)
                {
                    seamodem_status.positionTransmit = true;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A range counts as heard unless it is exactly -1. The count of heard ranges picks the
        /// quality. For example, ranges 3, -1, -1, 8 give a count of 2, which is LOW.
        /// </summary>
        private ACOUSTIC_SIGNAL_QUALITY checkAcousticQualitySignal(float b1, float b2, float b3, float b4)
        {
            try
            {
                int numberOfBeaconsInTouch = 0;
                if (b1 != -1)
                    numberOfBeaconsInTouch++;
                if (b2 != -1)
                    numberOfBeaconsInTouch++;
                if (b3 != -1)
                    numberOfBeaconsInTouch++;
                if (b4 != -1)
                    numberOfBeaconsInTouch++;

                // One and two heard ranges both map to LOW.
                switch (numberOfBeaconsInTouch)
                {
                    case 0:
                        return ACOUSTIC_SIGNAL_QUALITY.NONE;
                    case 1:
                        return ACOUSTIC_SIGNAL_QUALITY.LOW;
                    case 2:
                        return ACOUSTIC_SIGNAL_QUALITY.LOW;
                    case 3:
                        return ACOUSTIC_SIGNAL_QUALITY.MEDIUM;
                    case 4:
                        return ACOUSTIC_SIGNAL_QUALITY.HIGH;
                    default:
                        return ACOUSTIC_SIGNAL_QUALITY.NA;
                }
            }
            catch (Exception)
            {
                return ACOUSTIC_SIGNAL_QUALITY.NONE;
            }

        }

        /// <summary>
        /// Returns the same random value for 101 calls in a row. The first call finds counter 0,
        /// draws a value and leaves counter at 1. The next draw comes on the 102nd call, when
        /// counter enters above 100, and then the cycle repeats.
        /// </summary>
        private ACOUSTIC_SIGNAL_QUALITY getRandomAcousticQuality()
        {
            if (counter == 0 || counter > 100)
            {
                try
                {
                    // Next(0, 5) gives an integer from 0 to 4, which is cast to the enum.
                    randomQuality = (ACOUSTIC_SIGNAL_QUALITY)random.Next(0, 5);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                counter = 0;
            }

            counter++;

            return randomQuality;
        }

        private void sendModemConfiguration()
        {
        }
    }
}
