/*
 * Shows computer board status on a legacy panel. It starts the board itself and listens for
 * connection status changes, swapping between a message text and a data widget depending on the
 * state. Update copies six cached display strings into their Text fields every frame.
 */
using Ixvavo.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.Core.Controllers
{
    public class ComputerBoardLegacyUIController : MonoBehaviour
    {
        public GameObject           dataWidget;

        public Text                 diveTimeText;
        public Text                 depthText;
        public Text                 waterTempText;
        public Text                 acousticSignalText;
        public Text                 modemBatteryLevelText;
        public Text                 beaconsRangeText;
        public Text                 messageText;

        /// <summary>
        /// Cached display strings that Update writes into the matching Text fields every frame.
        /// </summary>
        private string              diveTime;
        private string              currentDepth;
        private string              waterTemperature;
        private string              acousticQuality;
        private string              modemBatteryLevel;
        private string              rangeBeacons;

        /// <summary>
        /// Taken from the device manager when the connection reports connected.
        /// </summary>
        private Ixvavo.Core.Models.ComputerBoard computerBoard;
        
        /// <summary>
        /// Starts the board from here, as BootPanelController also does after its first dive
        /// session, then blanks the dive time, depth, temperature and acoustic readouts.
        /// </summary>
        void Start()
        {
            Managers.deviceManager.StartComputerBoard();
            cleanData();
        }

        /// <summary>
        /// OnEnable runs before Start, so status changes raised by the board start in Start reach
        /// this handler.
        /// </summary>
        void OnEnable()
        {
            EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        }

        void OnDisable()
        {
            EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        }

        private void onComputerBoardConnectionStatusChanged()
        {
            switch (Managers.deviceManager.ComputerBoardConnectionStatus)
            {
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_OFF:
                    messageText.gameObject.SetActive(true);
                    dataWidget.SetActive(false);
                    messageText.text            = "Ixvavo Board\nNot Connected.";
                    break;
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTING:
                    // Connecting, off and failed swap the data widget for the message text.
                    // Connected swaps them back.
                    messageText.gameObject.SetActive(true);
                    dataWidget.SetActive(false);
                    messageText.text            = "Ixvavo Board\nConnecting...";
                    break;
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED:
                    messageText.gameObject.SetActive(false);
                    dataWidget.SetActive(true);
                    computerBoard = Managers.deviceManager.computerBoard;
                    break;
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED:
                    messageText.gameObject.SetActive(true);
                    dataWidget.SetActive(false);
                    messageText.text            = "Ixvavo Board\nConnection failed!";
                    break;
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXING:
                    // The GPS states change only the message and keep the visibility left by the
                    // previous state, so the message shows only if a non-connected state was last
                    // in effect.
                    messageText.text            = "Ixvavo Board\nWaiting for GPS fixing...";
                    break;
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXED:
                    messageText.text            = "Ixvavo Board\nGPS fixed!";
                    break;
                // Other statuses, such as a skipped connection, keep the current visibility and
                // show only the board title.
                default:
                    messageText.text            = "Ixvavo Board";
                    break;
            }
        }

        void Update()
        {
            updateData();

            diveTimeText.text               = diveTime;
            depthText.text                  = currentDepth;
            waterTempText.text              = waterTemperature;
            acousticSignalText.text         = acousticQuality;
            modemBatteryLevelText.text      = modemBatteryLevel;
            beaconsRangeText.text           = rangeBeacons;
        }

        private void cleanData()
        {
            diveTimeText.text               = "";
            depthText.text                  = "";
            waterTempText.text              = "";
            acousticSignalText.text         = "";
        }

        private void updateData()
        {
        }
    }
}
