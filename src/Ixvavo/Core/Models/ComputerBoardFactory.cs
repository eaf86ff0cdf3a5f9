/*
 * Chooses the ComputerBoard subclass for a configured board type and passes it the board's address
 * and ports.
 */
using System;
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Helpers.Misc;

namespace Ixvavo.Core.Models
{
   
    public class ComputerBoardFactory
    {
       
        public static ComputerBoard createComputerBoard(IxvavoSettings ixvavoSettings)
        {
            // Unpacks the settings into the explicit overload, so both entry points share one
            // switch.
            return createComputerBoard(ixvavoSettings.computerBoardIp, ixvavoSettings.computerBoardTcpPort, ixvavoSettings.computerBoardUdpPort, ixvavoSettings.computerBoardType);
        }
        
        public static ComputerBoard createComputerBoard(string computerBoardIp, int computerBoardTcpPort, int computerBoardUdpPort, IxvavoSettings.COMPUTER_BOARD_TYPE computerBoardType)
        {
            DebugLogHelper.printLog("IXVAVO","Computer Board Type: "+computerBoardType,DebugLogHelper.LOG_TYPE.INFO);

            switch (computerBoardType)
            {
                case IxvavoSettings.COMPUTER_BOARD_TYPE.SEATRAC:
                    return new IxvavoBoard(computerBoardIp, computerBoardTcpPort, computerBoardUdpPort);
                    

                case IxvavoSettings.COMPUTER_BOARD_TYPE.SEAMODEM:
                    return new SeaModemV2(computerBoardIp, computerBoardTcpPort, computerBoardUdpPort);

                case IxvavoSettings.COMPUTER_BOARD_TYPE.EVOLOGICS:
                    return new DockingStation(computerBoardIp,computerBoardTcpPort,computerBoardUdpPort);
                

                case IxvavoSettings.COMPUTER_BOARD_TYPE.WSENSE:
                    // This board gets only the TCP port; the UDP port is not passed.
                    return new WsenseBoard(computerBoardIp, computerBoardTcpPort);

                default:


                    // Any unmatched type gives a NoComputerBoard rather than null, so callers
                    // always get an object.
                    return new NoComputerBoard();
            }

        }
    }
}
