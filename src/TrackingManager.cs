using UnityEngine;
using Ixvavo.Core.Models;
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Helpers.Misc;
using UnityEngine.Events;

/// <summary>
/// Chooses how the diver position is computed: acoustic board, VIO, or a blend of both. Keeps the
/// hybrid state between frames.
/// </summary>
public class TrackingManager : MonoBehaviour, IGameManager
{
    public ManagerStatus status { get; private set; }

    public enum TRACKING_MODE
    {
        ONLY_ACOUSTIC,
        ONLY_VIO,
        HYBRID,
        HYBRID_2,
    };

    TRACKING_MODE trackingMode;

    [HideInInspector]
    public bool VioDisabledForDebug = true;

    ComputerBoard computerBoard;
    public TRACKING_MODE TrackingMode
    {
        get { return trackingMode; }
        set
        {
            trackingMode = value;
            EventManager.TriggerEvent(Event.TRACKING_MODE_CHANGED);
        }
    }

    public VioController vioController { get; private set; }

    private bool bootCompletedJustNotified = false;

    public void Startup()
    {
        status = ManagerStatus.Initializing;
        // Starts in acoustic mode, since that path only needs the computer board.
        TrackingMode = TRACKING_MODE.ONLY_ACOUSTIC;
        vioController = getVioController();
        status = ManagerStatus.Started;
    }

    private void OnEnable()
    {
        EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        EventManager.StartListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);

    }

    private void OnDisable()
    {
        EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        EventManager.StopListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
    }

    private void onComputerBoardConnectionStatusChanged()
    {
        computerBoard = Managers.deviceManager.computerBoard;
    }

    private void onBootStatusChanged()
    {
        switch (Managers.projectManager.BootStatus)
        {
            case ProjectManager.BOOT_STATUS.BOOT_DISABLED_FOR_DEBUG:
            case ProjectManager.BOOT_STATUS.BOOT_COMPLETED:
                // BOOT_COMPLETED may be notified more than once. The flag limits VIO
                // initialisation to the first notification.
                if (isVioSupported() && !bootCompletedJustNotified)
                {
                    Debug.Log("Initializing Vio...");
                    vioController.initVioEngine();
                }
                else
                {
                    Debug.Log("Vio disabled!");
                }
                // Set even when VIO is skipped, so a later notification cannot start it either.
                bootCompletedJustNotified = true;
                break;
        }
    }

    private VioController getVioController()
    {
        return Managers.dependeces.GetComponent<ARCoreController>();
    }
    /// <summary>
    /// Of the listed projects, only FENRODOR supports VIO.
    /// </summary>
    public bool isVioSupported()
    {

        if (VioDisabledForDebug)
            return false;


        switch (Managers.projectManager.projectType)
        {
            case ProjectManager.PROJECT_TYPES.GARBERO:
                return false;
            case ProjectManager.PROJECT_TYPES.CALSAZO:
                return false;
            case ProjectManager.PROJECT_TYPES.FENRODOR:
                return true;
            case ProjectManager.PROJECT_TYPES.GARSATIA:
                return false;
            case ProjectManager.PROJECT_TYPES.JALVILIO:
                return false;
            case ProjectManager.PROJECT_TYPES.TELDERIA:
                return false;
            default:
                break;
        }
        return false;
    }

    public string getTrackingModeString()
    {
        switch (TrackingMode)
        {
            case TRACKING_MODE.ONLY_ACOUSTIC:
                return "ONLY_ACOUSTIC";

            case TRACKING_MODE.ONLY_VIO:
                return "ONLY_VIO";

            case TRACKING_MODE.HYBRID:
                return "HYBRID";

            case TRACKING_MODE.HYBRID_2:
                return "HYBRID_2";

        }
        return "NONE";
    }

    /// <summary>
    /// Cycles ONLY_ACOUSTIC to ONLY_VIO to HYBRID and back. HYBRID_2 is never reached through this
    /// cycle and goes back to ONLY_ACOUSTIC.
    /// </summary>
    public void switchTrackingMode()
    {
        switch (TrackingMode)
        {
            case TRACKING_MODE.ONLY_ACOUSTIC:
                TrackingMode = TRACKING_MODE.ONLY_VIO;
                break;

            case TRACKING_MODE.ONLY_VIO:
                TrackingMode = TRACKING_MODE.HYBRID;
                break;

            case TRACKING_MODE.HYBRID:
                TrackingMode = TRACKING_MODE.ONLY_ACOUSTIC;
                break;

            case TRACKING_MODE.HYBRID_2:
                TrackingMode = TRACKING_MODE.ONLY_ACOUSTIC;
                break;
        }
    }

    public Vector3 getPosition()
    {
        switch (TrackingMode)
        {
            case TRACKING_MODE.ONLY_ACOUSTIC:
                return getAcousticPosition();

            case TRACKING_MODE.ONLY_VIO:
                return getVioPosition();

            case TRACKING_MODE.HYBRID:
                return getHybridPosition();

            // HYBRID_2 and any other value use the acoustic position.
            default:
                return getAcousticPosition();
        }
    }

    public Vector3 getHybridPosition()
    {
        // Every board type currently uses the seamodem blend.
        switch (Managers.projectManager.ixvavoSettings.computerBoardType)
        {
            case IxvavoSettings.COMPUTER_BOARD_TYPE.SEAMODEM:
                return getHybridPosition_seamodem();

            default:
                return getHybridPosition_seamodem();
        }
    }

    public Vector3 getAcousticPosition()
    {
        if (computerBoard != null)
            return computerBoard.getComputerBoardData().unityPosition;
        // With no board connected yet, the origin is returned.
        return Vector3.zero;
    }

    public Vector3 getVioPosition()
    {
        return vioController.getPositionOrientedToNorth();
    }

    // - Hybrid Approach: 
    // use Vio
    // but in case of faulty vio readings or drift
    // use acoustic reference points (depending on quality of signal)

    //in this example we manage correction only in the x and z axis (in the horizontal plane)
    /*
	HYBRID POSITIONING ALGORITHM

	1)run
		new_position = absolute_vio_position
		if (vio.isTracking() && distanceTraveledFromLastCheckRef>soglia)
			new_position = absolute_vio_position

	2)check if recompute vio reference:
			recompute vio ref PoinST (set orientation=>north, set position = this new position)
			if (hydrophone.signalQuality==HIGH) 
				set absolute_vio_position=acoustic_ref_point
			else
				set absolute_vio_position=new_position

			recompute distanceTraveledFromLastCheckRef
	*/
    Vector3 lastVioPosition = Vector3.zero;
    Vector3 lastAbsoluteVioPosition = Vector3.zero;
    bool vioNotReferenced = true;

    /// <summary>
    /// Called once per position query. State carries over between calls. deltaMoved is the VIO
    /// displacement since the last call. It is added to the acoustic fix when the signal is
    /// HIGH or after a reset, and to the previous absolute VIO position otherwise. Example:
    /// acoustic (10,-5,4), last VIO (1,0,1), VIO now (1.5,0,2). deltaMoved is (0.5,0,1) and
    /// absolute is (10.5,-5,5). With a signal present, the average is (10.25,-5,4.5), and y is then
    /// set to the acoustic -5.
    /// </summary>
    private UnityEngine.Vector3 getHybridPosition_seamodem()
    {
        if (computerBoard == null)
            return Vector3.zero;

        ComputerBoard.ComputerBoardData computerBoardData = computerBoard.getComputerBoardData();

        //i consider only x and z axis for the hybrid tracking
        Vector3 new_position;
        Vector3 absoluteVioPosition;
        Vector3 vioPosition = vioController.getPositionOrientedToNorth();
        Vector3 deltaMoved = vioPosition - lastVioPosition;

        if (vioController.isTracking())
        {
            if (computerBoardData.acousticSignalQuality == ComputerBoard.ACOUSTIC_SIGNAL_QUALITY.HIGH || vioNotReferenced)
            {
                vioNotReferenced = false;
                absoluteVioPosition = computerBoardData.unityPosition + deltaMoved;
            }
            else
            {
                // After the first anchored frame, later frames without a HIGH signal integrate VIO
                // motion from the last absolute position.
                vioNotReferenced = false;
                absoluteVioPosition = lastAbsoluteVioPosition + deltaMoved;
            }

            switch (computerBoardData.acousticSignalQuality)
            {
                case ComputerBoard.ACOUSTIC_SIGNAL_QUALITY.NA:
                case ComputerBoard.ACOUSTIC_SIGNAL_QUALITY.NONE:
                    new_position = absoluteVioPosition;
                    break;

                case ComputerBoard.ACOUSTIC_SIGNAL_QUALITY.LOW:
                case ComputerBoard.ACOUSTIC_SIGNAL_QUALITY.MEDIUM:
                case ComputerBoard.ACOUSTIC_SIGNAL_QUALITY.HIGH:
                    new_position = (computerBoardData.unityPosition + absoluteVioPosition) / 2;
                    // Depth comes from the acoustic reading only. The VIO y does not affect the
                    // result.
                    new_position.y = computerBoardData.unityPosition.y;
                    break;

                default:
                    new_position = computerBoardData.unityPosition;
                    break;
            }

            lastVioPosition = vioPosition;
            lastAbsoluteVioPosition = absoluteVioPosition;
        }
        else
        {
            //so in case we lost vio tracking
            new_position = computerBoardData.unityPosition;
            // When VIO tracking is lost, the next tracked frame re-anchors to the acoustic fix.
            // lastVioPosition follows the VIO position meanwhile, so that first delta is only the
            // motion since the last lost frame.
            vioNotReferenced = true;
            lastVioPosition = vioPosition;
            lastAbsoluteVioPosition = Vector3.zero;
        }

        return new_position;
    }

    public void ResetAll()
    {

    }


}
