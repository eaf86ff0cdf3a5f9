/*
 * Shows the latest ranges reported by the computer board as a list of rows. The panel's children
 * start hidden and empty. When a connection status event reports the board as connected, the
 * children are shown and a coroutine rebuilds the rows from the board's ranges once a second,
 * until the next status event stops it.
 */
using Ixvavo.Core.Models;

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.Core.Controllers
{
    public class RangesPanelController : MonoBehaviour
    {
        public GameObject rangeRowPrefab;
        public Transform rangesFather;

        private ComputerBoard computerBoard = null;

        // ****************************** Mono Methods

        void Awake()
        {
            // Awake runs before OnEnable, so the panel is hidden before any status event can
            // arrive.
            deleteAllRows();
            setRangesPanelVisible(false);
        }

        void OnEnable()
        {
            EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        }

        void OnDisable()
        {
            EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        }

        // ****************************** Private Methods

        private void onComputerBoardConnectionStatusChanged()
        {
            // Each status ends the running updateRanges loop, and CONNECTED starts a single new one.
            StopAllCoroutines();
            if (Managers.deviceManager.ComputerBoardConnectionStatus == DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED)
            {
                setRangesPanelVisible(true);
                computerBoard = Managers.deviceManager.computerBoard;
                StartCoroutine(updateRanges());
            }
        }

        private void deleteAllRows()
        {
            foreach (Transform child in rangesFather)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Each pass destroys the previous rows and creates one per range key; Destroy takes effect
        /// at the end of the frame, so the old rows disappear as the new ones appear.
        /// </summary>
        private IEnumerator updateRanges()
        {
            while (true)
            {
                deleteAllRows();

                // update ranges
                foreach (string rangeId in computerBoard.getComputerBoardData().ranges.Keys)
                {
                    ComputerBoard.Range tempRange = null;
                    computerBoard.getComputerBoardData().ranges.TryGetValue(rangeId, out tempRange);

                    GameObject go = Instantiate(rangeRowPrefab, rangesFather);
                    Text[] texts = go.GetComponentsInChildren<Text>();

                    // A row needs exactly three Texts: beacon id, distance and time. Otherwise the
                    // problem is logged, and the loop waits one frame and then goes on with the
                    // next range.
                    if (texts != null && texts.Length == 3)
                    {
                        texts[0].text = tempRange.beaconId;
                        // Distance shows up to two decimals: 3.456 gives 3.46 m.
                        texts[1].text = tempRange.distance.ToString("###0.##") + " m";
                        texts[2].text = dateTimeToString(tempRange.timestamp);
                    }
                    else
                    {
                        Debug.Log("Malformed prefab in " + name);
                        yield return false;
                    }
                }
                yield return new WaitForSeconds(1);
            }
        }

        private void setRangesPanelVisible(bool visible)
        {
            // Only the direct children are toggled, not this object, so the component stays
            // enabled and keeps listening for events.
            foreach (Transform child in this.transform)
            {
                child.gameObject.SetActive(visible);
            }
        }

        private string dateTimeToString(System.DateTime mDateTime)
        {
            return mDateTime.Hour.ToString("00") + ":" + mDateTime.Minute.ToString("00") + ":" + mDateTime.Second.ToString("00");
        }
    }
}
