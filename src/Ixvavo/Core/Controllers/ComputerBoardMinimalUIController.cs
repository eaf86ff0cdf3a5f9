/*
 * Shows a compact panel of dive readings from the connected computer board. The panel starts
 * hidden and empty. A connection status event hides it while connecting. On connect it rebuilds
 * one widget row per reading, caches each row's value Text and stores the board. From then on,
 * Update reformats the board's timer, depth, acoustic quality, GPS, temperature and battery values
 * every frame and writes them into the cached Texts. Which rows are shown depends on the
 * configured board type.
 */
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Models;

using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Ixvavo.Core.Controllers
{
    public class ComputerBoardMinimalUIController : MonoBehaviour
    {
        public GameObject widgetPrefab;
        public GameObject widgets;
        public StatusBarUIController statusBarUIController;

        /// <summary>
        /// Value Texts of the rows, filled in instantiateComputerBoardRows and written every frame
        /// by updateData; they are null until the first connection.
        /// </summary>
        private Text diveTimeText;
        private Text depthText;
        private Text waterTempText;
        private Text acousticSignalText;
        private Text modemBatteryLevelText;
        private Text latitudeText;
        private Text longitudeText;


        private string diveTimeString = "";
        private string currentDepthString = "";
        private string waterTemperatureString = "";
        private string acousticQualityString = "";
        private string modemBatteryLevelString = "";
        private string latitudeString = "";
        private string longitudeString = "";
        /// <summary>
        /// Set only on connect; while it is null, Update does nothing, so updateData never runs
        /// before the value Texts exist.
        /// </summary>
        private ComputerBoard computerBoard = null;

        // ****************************** Mono Methods

        void Start()
        {
			deleteAllRows();
			widgets.SetActive(false);
		}

		void OnEnable()
		{
			// Subscribing and unsubscribing are paired with enable and disable, so a disabled
			// panel receives no status changes.
			EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);

		}

		void OnDisable()
		{
			EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);

		}

		// ****************************** Private Methods

		private string basepath = "ui/96px/";

		private void deleteAllRows()
        {
            foreach (Transform child in widgets.transform)
            {
                Destroy(child.gameObject);
            }
        }

        private void instantiateComputerBoardRows()
        {
			// Clears any rows left from an earlier connection before the seven new ones are added.
			deleteAllRows();

            // Parents
            GameObject timeGO = Instantiate(widgetPrefab, widgets.transform);
            GameObject depthGO = Instantiate(widgetPrefab, widgets.transform);
            GameObject tempGO = Instantiate(widgetPrefab, widgets.transform);
            GameObject signalGO = Instantiate(widgetPrefab, widgets.transform);
            GameObject batteryLevelGO = Instantiate(widgetPrefab, widgets.transform);
            GameObject latitudeGO = Instantiate(widgetPrefab, widgets.transform);
            GameObject longitudeGO = Instantiate(widgetPrefab, widgets.transform);

            // Images
            Image timeImage = timeGO.GetComponentsInChildren<Image>()[1];
            // GetComponentsInChildren includes the root object's own components, so each row's
            // icon is taken as the second Image in the prefab's hierarchy; the prefab must keep
            // that order.
            Image depthImage = depthGO.GetComponentsInChildren<Image>()[1];
            Image tempImage = tempGO.GetComponentsInChildren<Image>()[1];
            Image signalImage = signalGO.GetComponentsInChildren<Image>()[1];
            Image batteryLevelImage = batteryLevelGO.GetComponentsInChildren<Image>()[1];
            Image latitudeImage = latitudeGO.GetComponentsInChildren<Image>()[1];
            Image longitudeImage = longitudeGO.GetComponentsInChildren<Image>()[1];

            // Resources.Load takes paths relative to a Resources folder without the file
            // extension, here under basepath.
            timeImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-time-96");
            depthImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-descending-sorting-96");
            tempImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-temperature-96");
            signalImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-online-96");
            batteryLevelImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-full-battery-96");
            latitudeImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-latitude-96");
            longitudeImage.sprite = UnityEngine.Resources.Load<Sprite>(basepath + "icons8-longitude-96");

            // Titles
            Text timeText = timeGO.GetComponentsInChildren<Text>()[0];
            // In each row the first Text is the title and the second is the value; these locals
            // share names with the fields but only hold titles, and the value fields are set below
            // through this.
            Text depthText = depthGO.GetComponentsInChildren<Text>()[0];
            Text tempText = tempGO.GetComponentsInChildren<Text>()[0];
            Text signalText = signalGO.GetComponentsInChildren<Text>()[0];
            Text modemBatteryLevelText = batteryLevelGO.GetComponentsInChildren<Text>()[0];
            Text latituteText = latitudeGO.GetComponentsInChildren<Text>()[0];
            Text longitudeText = longitudeGO.GetComponentsInChildren<Text>()[0];

            timeText.text = "Time";
            depthText.text = "Depth";
            tempText.text = "Temp";
            signalText.text = "Signal";
            modemBatteryLevelText.text = "Battery";
            latituteText.text = "Lat";
            longitudeText.text = "Lon";

            // Values
            this.diveTimeText = timeGO.GetComponentsInChildren<Text>()[1];
            this.depthText = depthGO.GetComponentsInChildren<Text>()[1];
            this.waterTempText = tempGO.GetComponentsInChildren<Text>()[1];
            this.acousticSignalText = signalGO.GetComponentsInChildren<Text>()[1];
            this.modemBatteryLevelText = batteryLevelGO.GetComponentsInChildren<Text>()[1];
            this.latitudeText = latitudeGO.GetComponentsInChildren<Text>()[1];
            this.longitudeText = longitudeGO.GetComponentsInChildren<Text>()[1];

            // latitudeText here is the field, because the title local is named latituteText, so
            // both font sizes apply to the value Texts.
            latitudeText.fontSize = 35;
            this.longitudeText.fontSize = 35;

            IxvavoSettings.COMPUTER_BOARD_TYPE cType = Managers.projectManager.ixvavoSettings.computerBoardType;

            // manage widgets visibility
            switch (cType)
            {
                // WSENSE boards show time, depth and position; every other type shows time, depth,
                // temperature, signal and battery instead.
                case IxvavoSettings.COMPUTER_BOARD_TYPE.WSENSE:
                    tempGO.SetActive(false);
                    signalGO.SetActive(false);
                    batteryLevelGO.SetActive(false);
                    break;
                default:
                    latitudeGO.SetActive(false);
                    longitudeGO.SetActive(false);
                    break;
            }
        }

        private void onComputerBoardConnectionStatusChanged()
        {
            // Only connecting and connected are handled; any other status leaves the widgets and
            // the stored board as they are, so Update keeps refreshing them.
            switch (Managers.deviceManager.ComputerBoardConnectionStatus)
            {
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTING:
					widgets.SetActive(false);
					break;
                case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED:
                    widgets.SetActive(true);
					// Rows are built before computerBoard is set, so the first Update after this
					// already has value Texts to write.
					instantiateComputerBoardRows();
                    computerBoard = Managers.deviceManager.computerBoard;
                    break;
            }
        }
        
        // Update is called once per frame
        void Update()
        {
            if (computerBoard == null) return;
            updateData();
        }

        private void updateData()
        {
            ComputerBoard.ComputerBoardData data = this.computerBoard.getComputerBoardData();

            // Minutes and seconds are zero padded: 3 and 7 give 03:07.
            diveTimeString = this.computerBoard.clockTimer.minutes.ToString("00") + ":" + this.computerBoard.clockTimer.seconds.ToString("00");
            // Depth is the negated y of the diver position with at most one decimal: a y of -12.34
            // shows as 12.3 mt, and 0 shows as 0 mt.
            currentDepthString = (-this.computerBoard.diverPosition.y).ToString("##0.#") + " mt";
            acousticQualityString = data.getAcousticQualityString();

            // Without a GPS coordinate the latitude and longitude Texts keep their last values;
            // coordinates show up to six decimals.
            if(data.gpsCoordinate != null)
            {
                latitudeString = data.gpsCoordinate.latitude.ToString("##0.######");
                longitudeString = data.gpsCoordinate.longitude.ToString("##0.######");

                latitudeText.text = latitudeString;
                longitudeText.text = longitudeString;
            }

            // A value of -1 marks a missing reading and shows NA; otherwise a reading of 18 shows
            // as 18°.
            if (data.waterTemperature == -1)
            {
                waterTemperatureString = "NA";
            }
            else
            {
                waterTemperatureString = data.waterTemperature + "°";
            }

            // The same -1 rule applies to the battery, and a level of 80 shows as 80%.
            if (data.batteryLevel == -1)
            {
                modemBatteryLevelString = "NA";
            }
            else
            {
                modemBatteryLevelString = data.batteryLevel + "%";
            }

            this.diveTimeText.text = diveTimeString;
            this.depthText.text = currentDepthString;
            this.acousticSignalText.text = acousticQualityString;
            this.waterTempText.text = waterTemperatureString;
            this.modemBatteryLevelText.text = modemBatteryLevelString;
        }
    }


}
