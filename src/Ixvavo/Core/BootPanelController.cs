/*
 * Drives the boot screen. It listens for status events from the project, environment, POI,
 * dive-session and device managers, shows a matching message in one shared status text, and moves
 * the boot on by starting the next stage when a stage succeeds. Control runs as a chain. Start
 * asks for a connection check, and a loaded place list opens the dive plan selection panel. A
 * downloaded dive plan starts basemap loading, loaded basemaps start POI loading, loaded POIs
 * start the dive session, and the first created session starts the computer board. Every handler
 * overwrites the same text, so only the latest event's message is visible.
 */
using Ixvavo.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.Core
{
    namespace Controllers
    {
        public class BootPanelController : MonoBehaviour
        {
            /// <summary>
            /// Hidden in Awake and shown when the place list reports loaded; the public open and
            /// close methods also toggle it.
            /// </summary>
            public GameObject diveProfileSelectionPanel;
            public Image splashImage;
            public Text statusText;
            public Text versionText;
            public GameObject loadingBubble;
            /// <summary>
            /// Used here only to close every panel when boot is disabled for debug.
            /// </summary>
            public PanelsController panelsController;

            /// <summary>
            /// Guards the computer board start so it runs on the first created dive session only;
            /// nothing sets it back to true.
            /// </summary>
            private bool isFirstTrigger = true;

            /// <summary>
            /// Unity runs OnEnable before Start, so every listener is in place before Start begins
            /// the connection check that raises the first boot events.
            /// </summary>
            void OnEnable()
            {
                EventManager.StartListening(Event.BOOT_STATUS_CHANGED,                          onBootStatusChanged);
                EventManager.StartListening(Event.ENVIRONMENT_LOADING_STATUS_CHANGED,           onEnvironmentLoadingStatusChanged);
                EventManager.StartListening(Event.POI_LOADING_STATUS_CHANGED,                   onPoiLoadingStatusChanged);
                EventManager.StartListening(Event.DIVE_SESSION_CREATION_STATUS_CHANGED,         onDiveSessionCreationStatusChanged);
                EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED,     onComputerBoardConnectionStatusChanged);
            }

            /// <summary>
            /// Each StartListening has a matching StopListening with the same delegate, so a
            /// disabled panel stops receiving these events.
            /// </summary>
            void OnDisable()
            {
                EventManager.StopListening(Event.BOOT_STATUS_CHANGED,                           onBootStatusChanged);
                EventManager.StopListening(Event.ENVIRONMENT_LOADING_STATUS_CHANGED,            onEnvironmentLoadingStatusChanged);
                EventManager.StopListening(Event.POI_LOADING_STATUS_CHANGED,                    onPoiLoadingStatusChanged);
                EventManager.StopListening(Event.DIVE_SESSION_CREATION_STATUS_CHANGED,          onDiveSessionCreationStatusChanged);
                EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED,      onComputerBoardConnectionStatusChanged);
            }

            /// <summary>
            /// Awake reads the project type from the project manager, so that manager must already
            /// be available when this component wakes.
            /// </summary>
            void Awake()
            {
                setProjectSplashImage();
                // Hidden here so the selection panel stays out of view until the place list has
                // loaded.
                diveProfileSelectionPanel.SetActive(false);
            }

            void Start()
            {
                // Starts the boot sequence; the BOOT_STATUS_CHANGED events it leads to come back
                // through onBootStatusChanged.
                Managers.projectManager.checkInternetConnection();
                // Adds a v prefix, so an application version of 1.2 displays as v1.2.
                versionText.text = "v" + Application.version;
            }

            /// <summary>
            /// Reads the project manager's current boot status rather than any event payload, maps
            /// it to a fixed label, runs the follow-up action for the statuses that move the boot
            /// on, and puts the manager's bootStatusMessage on a second line.
            /// </summary>
            private void onBootStatusChanged()
            {
                string bootStatusChangedString;

                switch (Managers.projectManager.BootStatus)
                {
                    case ProjectManager.BOOT_STATUS.CHECKING_INTERNET_CONNECTION:
                        bootStatusChangedString     = "Checking connection to Ixvavo Cloud...";
                        break;
                    case ProjectManager.BOOT_STATUS.NO_NETWORK_CONNECTION:
                        bootStatusChangedString     = "Cannot connect to Ixvavo Cloud...\nDo you want to retry or continue without connection?\nIf you choose to continue you will be able to see only the Underwater Sites and the Dive Plans previously downloaded on the tablet.";
                        break;
                    case ProjectManager.BOOT_STATUS.CHECKING_CACHE_INTEGRITY:
                        bootStatusChangedString     = "Cache checking...";
                        break;
                    case ProjectManager.BOOT_STATUS.CHECK_CACHE_INTEGRITY_FAILED:
                        bootStatusChangedString     = "Cache checking...error!";
                        break;
                    case ProjectManager.BOOT_STATUS.CHECK_CACHE_INTEGRITY_SUCCESS:
                        bootStatusChangedString     = "Cache checking...OK!";
                        break;
                    case ProjectManager.BOOT_STATUS.PLACES_DOWNLOADING:
                        bootStatusChangedString     = "Cloud sync...";
                        break;
                    case ProjectManager.BOOT_STATUS.PLACES_DOWNLOAD_FAILED:
                        bootStatusChangedString     = "Cloud sync...error!";
                        break;
                    case ProjectManager.BOOT_STATUS.PLACES_LOADED:
                        bootStatusChangedString     = "Select an Underwater Site and a related Dive Plan.";
                        // The loaded place list reveals the selection panel so a site and a dive
                        // plan can be chosen.
                        openDiveProfileSelectionPanel();
                        break;
                    case ProjectManager.BOOT_STATUS.CACHE_LOADING:
                        bootStatusChangedString     = "Cash loading...";
                        break;
                    case ProjectManager.BOOT_STATUS.CACHE_LOADING_FAILED:
                        bootStatusChangedString     = "Cash loading...error!";
                        break;
                    case ProjectManager.BOOT_STATUS.CACHE_LOADING_SUCCESS:
                        bootStatusChangedString     = "Cash loading...OK!";
                        break;
                    case ProjectManager.BOOT_STATUS.DIVE_PROFILE_DOWNLOADING:
                        bootStatusChangedString     = "Downloading dive plan data...";
                        break;
                    case ProjectManager.BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_FAILED:
                        bootStatusChangedString     = "Downloading dive plan data...error!!";
                        break;
                    case ProjectManager.BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_SUCCESS:
                        bootStatusChangedString     = "Downloading dive plan data...OK!";
                        // A successful dive plan download hands off to the environment manager;
                        // its basemap status events continue the chain in
                        // onEnvironmentLoadingStatusChanged.
                        Managers.environmentManager.loadBasemapsInEnvironment();
                        break;
                    case ProjectManager.BOOT_STATUS.BOOT_DISABLED_FOR_DEBUG:
                        // Debug boot closes all panels through the panels controller; the compass
                        // also becomes visible on this status.
                        panelsController.closeAllPanels();
                        bootStatusChangedString     = "Boot disabled for debug!";
                        break;
                    // Any status without its own case, BOOT_COMPLETED among them, falls back to a
                    // generic loading label.
                    default:
                        bootStatusChangedString     = "Loading...";
                        break;
                }

                // For example, PLACES_DOWNLOADING with a bootStatusMessage of abc shows Cloud
                // sync... on the first line and abc on the second.
                statusText.text = bootStatusChangedString + "\n" + Managers.projectManager.bootStatusMessage;
            }
            
            /// <summary>
            /// Follows the same pattern for basemaps: a successful load triggers POI loading, whose
            /// events arrive in onPoiLoadingStatusChanged, and the environment manager's
            /// ExtraStatusMessage goes on the second line.
            /// </summary>
            private void onEnvironmentLoadingStatusChanged()
            {
                string environmentLoadingStatusChangedString;

                switch (Managers.environmentManager.EnvironmentLoadingStatus)
                {
                    case EnvironmentManager.ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADING:
                        environmentLoadingStatusChangedString   = "Loading Maps...";
                        break;
                    case EnvironmentManager.ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADING_FAILED:
                        environmentLoadingStatusChangedString   = "Loading Maps...Failed!";
                        break;
                    case EnvironmentManager.ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADED:
                        environmentLoadingStatusChangedString   = "Loading Maps...OK!";
                        Managers.poiManager.loadPOIs();
                        break;
                    default:
                        environmentLoadingStatusChangedString   = "Loading...";
                        break;
                }

                statusText.text = environmentLoadingStatusChangedString + "\n" + Managers.environmentManager.ExtraStatusMessage;

            }

            private void onPoiLoadingStatusChanged()
            {
                string poiLoadingStatusChangedString;

                switch (Managers.poiManager.PoiLoadingStatus)
                {
                    case PoiManager.POI_LOADING_STATUS.POI_LOADING:
                        poiLoadingStatusChangedString   = "Loading POIs...";
                        break;
                    case PoiManager.POI_LOADING_STATUS.POI_LOADING_FAILED:
                        poiLoadingStatusChangedString   = "Loading POIs...Failed!";
                        break;
                    case PoiManager.POI_LOADING_STATUS.POI_LOADING_SUCCESS:
                        poiLoadingStatusChangedString   = "Loading POIs...OK";
                        // Loaded POIs start two things in order: first the closer-POI check, then
                        // the dive session, whose status events come back through
                        // onDiveSessionCreationStatusChanged.
                        Managers.poiManager.startCheckingCloserPOI();
                        Managers.diveSessionManager.createDiveSession();

                        break;
                    default:
                        poiLoadingStatusChangedString   = "Loading...";
                        break;
                }

                statusText.text = poiLoadingStatusChangedString + "\n" + Managers.poiManager.ExtraStatusMessage;
            }

            /// <summary>
            /// Unlike the other handlers, this one shows only the label, with no extra manager
            /// message.
            /// </summary>
            private void onDiveSessionCreationStatusChanged()
            {
                string diveSessionCreationStatusChangedString;

                switch (Managers.diveSessionManager.DiveSessionCreationStatus)
                {
                    case DiveSessionManager.DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATING:
                        diveSessionCreationStatusChangedString  = "Dive session creating...";
                        break;
                    case DiveSessionManager.DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATION_FAILED:
                        diveSessionCreationStatusChangedString  = "Dive session creation failed!";
                        break;
                    case DiveSessionManager.DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATED:
                        diveSessionCreationStatusChangedString  = "Dive session created!";
                        
                        // A later DIVE_SESSION_CREATED still updates the text, but the flag stops
                        // the board from being started again.
                        if(isFirstTrigger)
                        {
                            isFirstTrigger = false;
                            Managers.deviceManager.StartComputerBoard();
                        }

                        break;
                    default:
                        diveSessionCreationStatusChangedString  = "Dive session...";
                        break;
                }

                statusText.text = diveSessionCreationStatusChangedString;
            }

            /// <summary>
            /// The first line reads Computer Board with the configured board type in brackets,
            /// followed by the IP and TCP port joined by a colon. The connection state follows on
            /// the next line.
            /// </summary>
            private void onComputerBoardConnectionStatusChanged()
            {
                string computerBoardStatusString = string.Format("Computer Board [{0}] [{1}:{2}]\n", Managers.projectManager.ixvavoSettings.computerBoardType, Managers.projectManager.ixvavoSettings.computerBoardIp, Managers.projectManager.ixvavoSettings.computerBoardTcpPort);

                switch (Managers.deviceManager.ComputerBoardConnectionStatus)
                {
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_OFF:
                        computerBoardStatusString   += "Not Connected.";
                        break;
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTING:
                        computerBoardStatusString   += "Connecting...";
                        break;
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED:
                        // A connected board and a skipped connection both end with the
                        // start-navigation prompt after a blank line.
                        computerBoardStatusString   += "Connected!\n\n" + getStartNavigationString();
                        break;
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED:
                        computerBoardStatusString   += "Connection failed!";
                        break;
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXING:
                        computerBoardStatusString   += "Waiting for GPS fixing...";
                        break;
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXED:
                        computerBoardStatusString   += "GPS fixed!";
                        break;
                    case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_SKIPPED:
                        computerBoardStatusString   += "Connection skipped!\n\n" + getStartNavigationString();
                        break;
                    default:
                        computerBoardStatusString   += "Unknown status!";
                        break;
                }

                statusText.text = computerBoardStatusString;
            }

            /// <summary>
            /// Chooses a splash sprite path under Resources by project type and loads it into
            /// splashImage; cases with no assignment keep the initial path.
            /// </summary>
            public void setProjectSplashImage()
            {
                string imagePath = "";

                switch (Managers.projectManager.projectType)
                {
                    case ProjectManager.PROJECT_TYPES.GARBERO:
                        imagePath = "ui/images/splashscreen_l4d";
                        break;
                    case ProjectManager.PROJECT_TYPES.CALSAZO:
                        break;
                    case ProjectManager.PROJECT_TYPES.FENRODOR:
                        imagePath = "ui/images/splashscreen_imc";
                        break;
                    case ProjectManager.PROJECT_TYPES.GARSATIA:
                        imagePath = "ui/images/splashscreen_bluemed";
                        break;
                    case ProjectManager.PROJECT_TYPES.JALVILIO:
                        imagePath = "ui/images/splashscreen_musas2";
                        break;
                    case ProjectManager.PROJECT_TYPES.TELDERIA:
                        break;
                }

                splashImage.sprite = Resources.Load<Sprite>(imagePath);
            }

            /// <summary>
            /// Public toggles for the selection panel; within this class, only the PLACES_LOADED
            /// case opens it.
            /// </summary>
            public void openDiveProfileSelectionPanel()
            {
                diveProfileSelectionPanel.SetActive(true);
            }

            public void closeDiveProfileSelectionPanel()
            {
                diveProfileSelectionPanel.SetActive(false);
            }

            /// <summary>
            /// Builds the prompt in lower case, then upper-cases the first character. It reads Hold
            /// the tablet steady and press... when VIO is supported, and Press the start button...
            /// otherwise. s always has at least one character, so s[0] cannot go out of range.
            /// </summary>
            private string getStartNavigationString()
            {
                string s = "";
                
                if (Managers.trackingManager.isVioSupported())
                {
                    s = "hold the tablet steady and ";
                }

                s = s + "press the start button to begin the navigation.";

                return char.ToUpper(s[0]) + s.Substring(1);
            }
        }
    }
}
