/*
 * Connects to a board over one TCP socket that carries ASCII lines in both directions. Once
 * connect marks the board CONNECTED, it starts two threads. The listener thread turns
 * $LOCALIZATION,NOTIFY lines into positions and ranges in computerBoardData under the base class
 * mutex. The checker thread writes a node-id request every five seconds and calls turnOFF when no
 * notice has arrived since its last request. The two threads share connectionAlive: the checker
 * clears it before each request and the listener sets it on every POSITION, RANGE or NODE_ID
 * notice.
 */
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.Network;
using Ixvavo.Core.Helpers.SRT;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Ixvavo.Core.Models
{
    public class WsenseBoard : ComputerBoard
    {
        public string ip;
        public int tcp_port;

        private TcpClient tcpSocket = null;

        public CONNECTION_STATUS connection_status = CONNECTION_STATUS.DISCONNECTED;
        /// <summary>
        /// Written by both threads without the mutex: cleared by the checker and set by the
        /// listener.
        /// </summary>
        private bool connectionAlive = false;

        /// <summary>
        /// The board's NODE_ID reply to this request sets connectionAlive even when no position or
        /// range arrives.
        /// </summary>
        private string COMMAND_GET_NODE_ID = "$LOCALIZATION,GET,NODE_ID";

        /// <summary>
        /// Timestamps from the board are whole seconds counted from this UTC instant.
        /// </summary>
        DateTime dateTime1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public enum CONNECTION_STATUS
        {
            DISCONNECTED,
            CONNECTING,
            CONNECTED,
            FAILED
        }

        public WsenseBoard(string _ip, int _tcpPort)
        {
            ip = _ip;
            tcp_port = _tcpPort;
            connection_status = CONNECTION_STATUS.DISCONNECTED;
        }

        protected override bool connect(Action<string> onConnectionProgress)
        {
            try
            {
                Debug.Log("Connecting to WSense board: " + ip);

                // A call while already connected returns true and starts no further threads.
                if (connection_status == CONNECTION_STATUS.CONNECTED)
                    return true;

                // Connecting to WSense board.
                connection_status = CONNECTION_STATUS.CONNECTING;

                // A null socket means the connection failed. The status becomes FAILED and no
                // threads start.
                if ((tcpSocket = SocketHelper.connectToHost_TCP(ip, tcp_port)) == null)
                {
                    Debug.Log("Connecting to WSense board: " + ip + " [FAILED]");
                    connection_status = CONNECTION_STATUS.FAILED;
                    return false;
                }

                // CONNECTED must come before the threads start, because both of them loop only
                // while it holds.
                connection_status = CONNECTION_STATUS.CONNECTED;

                Thread tcpListenerThread = new Thread(task_tcpListener);
                tcpListenerThread.Start();
                Thread connectionChecker = new Thread(task_connectionChecker);
                connectionChecker.Start();
                return true;
            }
            catch (Exception e)
            {
                Debug.Log("Connecting to WSense board: " + ip + " [FAILED] " + e.Message);
                connection_status = CONNECTION_STATUS.FAILED;
                return false;
            }
        }

        protected override void disconnect()
        {
            try
            {
                // Closing the stream makes the listener's blocked ReadLine end or throw, and makes
                // the checker's next write throw.
                tcpSocket.GetStream().Close();
                tcpSocket.Close();
                connection_status = CONNECTION_STATUS.DISCONNECTED;
                Debug.Log("Wsense board correctly disconnected.");
            }
            catch (Exception e)
            {
                // The status becomes DISCONNECTED even when closing fails, so the threads still
                // stop.
                connection_status = CONNECTION_STATUS.DISCONNECTED;
                Debug.Log("WSense board disconnected with error: " + e.Message);
            }

        }

        private void task_tcpListener()
        {
            while (connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    // ReadLines disposes its reader when the stream ends, which also closes the
                    // network stream.
                    foreach (string message in ReadLines(tcpSocket.GetStream(), Encoding.ASCII))
                    {
                        handleTCPMessage(message);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Error in the communication with the TCP socket. " + e.Message);
                }
                // The stream is closed now, so no later pass could read it: the thread stops, and
                // the connection checker's next probe fails and turns the board off.
                break;
            }

            Debug.Log("TCP THREAD STOPPED");
        }

        private void task_connectionChecker()
        {
            // The writer shares the network stream that the listener reads from. WriteLine ends
            // each request with the writer's NewLine, which by default is Environment.NewLine.
            StreamWriter streamWriter = new StreamWriter(tcpSocket.GetStream(), Encoding.ASCII);
            while (connection_status == CONNECTION_STATUS.CONNECTED)
            {
                try
                {
                    // The flag is cleared before writing, so only notices that arrive after this
                    // request count.
                    connectionAlive = false;
                    streamWriter.WriteLine(COMMAND_GET_NODE_ID);
                    streamWriter.Flush();
                    // The board has five seconds to send any notice. The first check happens five
                    // seconds after connect.
                    Thread.Sleep(5000);
                    if (!connectionAlive)
                    {
                        turnOFF();
                    }

                }
                catch (Exception e)
                {
                    // The probe cannot be written once the connection is gone: the board is
                    // turned off, as when it stops answering.
                    Debug.Log("Exception in Thread ConnectionChecker: " + e.Message);
                    turnOFF();
                }
            }
            Debug.Log("ConnectionChecker thread STOPPED!");
        }

        private void handleTCPMessage(string message)
        {
            Debug.Log("WSense Message: " + message);
            try
            {
                // Lines that do not start with '$' are ignored. An empty line makes message[0]
                // throw, and the catch logs it.
                if (message[0] != '$') return;
                message = message.Substring(1);
                string[] tokens = message.Split(',');
                // Tokens are compared case-sensitively. Lines other than LOCALIZATION,NOTIFY, and
                // notices whose third token is unknown, fall through without effect.
                if (tokens[0] == "LOCALIZATION" && tokens[1] == "NOTIFY")
                {

                    switch (tokens[2])
                    {
                        case "POSITION":
                            string latitude = tokens[3];
                            string longitude = tokens[4];
                            string altitude = tokens[5];
                            // Splitting at '.' truncates fractional seconds without rounding, so
                            // "12.75" becomes "12".
                            string timestamp = tokens[6].Split('.')[0];
                            // Liveness is set before parsing, so even a malformed position counts
                            // as an answer from the board.
                            connectionAlive = true;

                            // Altitude is negated before building the GPS coordinate.
                            // The board sends decimal points, read with the invariant culture.
                            GPSCoordinate position = new GPSCoordinate(Double.Parse(latitude, CultureInfo.InvariantCulture), Double.Parse(longitude, CultureInfo.InvariantCulture), -Double.Parse(altitude, CultureInfo.InvariantCulture));
                            // The conversion runs before the mutex is taken, so it does not hold
                            // the lock.
                            Vector3 unityPosition = GeoConverterHelper.gps2unity(position, ref Managers.environmentManager.worldUnityReferencePoint);

                            // Applico queste modifiche in maniera thread safe.
                            mutex.WaitOne();
                            try
                            {
                                computerBoardData.timestamp = epochToLocalDateTime(long.Parse(timestamp));
                                computerBoardData.gpsCoordinate = position;
                                computerBoardData.unityPosition = unityPosition;
                                diverPosition = unityPosition;
                            }
                            finally
                            {
                                // Release the mutex, also when the timestamp does not parse.
                                mutex.ReleaseMutex();
                            }
                            break;

                        case "RANGE":
                            string nodeid = tokens[3];
                            string range = tokens[4];
                            // RANGE carries node id, range and timestamp. For example,
                            // "$LOCALIZATION,NOTIFY,RANGE,3,12.5,100.25" stores node "3" with
                            // range 12.5 at second 100.
                            timestamp = tokens[5].Split('.')[0];
                            connectionAlive = true;

                            // Applico queste modifiche in maniera thread safe.
                            mutex.WaitOne();
                            try
                            {
                                Range rangeEvent = new Range(epochToLocalDateTime(long.Parse(timestamp)), nodeid, float.Parse(range, CultureInfo.InvariantCulture));
                                computerBoardData.AddRange(rangeEvent);
                            }
                            finally
                            {
                                // Release the mutex, also when the timestamp or the range does not parse.
                                mutex.ReleaseMutex();
                            }
                            
                            break;

                        case "NODE_ID":
                            nodeid = tokens[3];
                            // The NODE_ID reply only marks the connection as alive.
                            connectionAlive = true;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Error handling message: [" + message + "] " + e.Message);
            }

        }

        /// <summary>
        /// Yields lines lazily until ReadLine returns null at the end of the stream. ReadLine
        /// splits on "\n", "\r" or "\r\n", and the line ends are not part of the yielded strings.
        /// </summary>
        private static IEnumerable<string> ReadLines(Stream source, Encoding encoding)
        {
            using (var reader = new StreamReader(source, encoding))
                for (string line; (line = reader.ReadLine()) != null;)
                    yield return line;
        }

        /// <summary>
        /// Adds the seconds to the UTC base and then converts to the device's local time. For
        /// example, 3600 is one hour after dateTime1970 in UTC before the conversion.
        /// </summary>
        private DateTime epochToLocalDateTime(long epoch)
        {
            return dateTime1970.AddSeconds(epoch).ToLocalTime();
        }
    }
}
