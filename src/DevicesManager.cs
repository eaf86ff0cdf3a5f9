/*
 * Keeps the link to a computer board and an external camera, and stores the device's gyro
 * quaternion and compass value. Startup resets the orientation, binds the camera API and starts a
 * watchdog thread. StartComputerBoard runs a second thread that builds the board from project
 * settings and turns it on, publishing each stage through ComputerBoardConnectionStatus, whose
 * setter raises COMPUTER_BOARD_CONNECTION_STATUS_CHANGED. Once the status reaches CONNECTED, the
 * watchdog turns the board on again whenever it reports OFF, until StopComputerBoard clears its
 * flags. The camera toggles send asynchronous requests and update their flags in the callbacks.
 */
using UnityEngine;
using System;
using Ixvavo.Core.Models;
using System.Threading;
using Ixvavo.Core.Helpers.Misc;

public partial class DevicesManager : MonoBehaviour, IGameManager
{
    public ManagerStatus status { get; private set; }
    public string extraStatusMessage { get; private set; }

    public ComputerBoard computerBoard { get; private set; }

    /// <summary>
    /// Both loops of task_keepComputerBoardOn test this flag. Once StopComputerBoard sets it to
    /// false, the watchdog thread ends after its current sleep or turnON call returns.
    /// </summary>
    bool keepComputerBoardOn = true;
    /// <summary>
    /// Set by StartComputerBoard and cleared by StopComputerBoard. task_StartComputerBoard reads it
    /// only after turnON returns, so an attempt stopped in the meantime leaves the status at OFF
    /// instead of writing CONNECTED or FAILED.
    /// </summary>
    bool startingComputerBoard = false;

    float compassOrientation;
    Quaternion gyroOrientation;
    COMPUTER_BOARD_CONNECTION_STATUS computerBoardConnectionStatus;

    public Quaternion GyroOrientation
    {
        get
        {
            return gyroOrientation;
        }
        set
        {
            gyroOrientation = value;
        }
    }

    /// <summary>
    /// Return the pitch in a EURO format (y axe of GyroOrientatio in the Unity framework)
    /// </summary>
    /// <value>PITCH in degrees (-180 <PITCH< 180)</value>
    public float getPitch()
    {
        // Quaternion-to-Euler conversion. Atan2 covers the full circle, so after Rad2Deg the
        // result lies in -180..180. Example: x = w = 0.7071 and y = z = 0 give Atan2(2*0.5,
        // 0.5-0.5) = Atan2(1, 0) = 90 degrees, and the identity quaternion gives 0.
        return Mathf.Atan2( 2*(GyroOrientation.y*GyroOrientation.z+GyroOrientation.w*GyroOrientation.x) , GyroOrientation.w*GyroOrientation.w-GyroOrientation.x*GyroOrientation.x-GyroOrientation.y*GyroOrientation.y+GyroOrientation.z*GyroOrientation.z)*Mathf.Rad2Deg;
    }

    /// <summary>
    /// Return the yaw in a EURO format (x axe of GyroOrientatio in the Unity framework)
    /// </summary>
    /// <value>YAW in degrees (-90 <YAW< 90)</value>
    public float getYaw()
    {
        // Asin only returns -90..90. Its argument stays within -1..1 for a unit quaternion, and a
        // value outside that range yields NaN. Example: y = w = 0.7071 gives Asin(-2*(0 - 0.5)) =
        // Asin(1) = 90 degrees.
        return Mathf.Asin(-2.0f*(GyroOrientation.x*GyroOrientation.z-GyroOrientation.w*GyroOrientation.y))*Mathf.Rad2Deg;
    }

    /// <summary>
    /// Return the roll in a EURO format (z axe of GyroOrientatio in the Unity framework)
    /// </summary>
    /// <value>ROLL in degrees (-180 <ROLL< 180)</value>
    public float getRoll()
    {
        // Same Atan2 form as getPitch, applied to the x-y and w-z terms. Example: z = w = 0.7071
        // gives Atan2(2*0.5, 0.5-0.5) = 90 degrees.
        return Mathf.Atan2(2*(GyroOrientation.x*GyroOrientation.y+GyroOrientation.w*GyroOrientation.z),GyroOrientation.w*GyroOrientation.w+GyroOrientation.x*GyroOrientation.x-GyroOrientation.y*GyroOrientation.y-GyroOrientation.z*GyroOrientation.z)*Mathf.Rad2Deg;
    }

    public float CompassOrientation
    {
        get
        {
            return compassOrientation;
        }
        set
        {
            compassOrientation = value;

        }
    }
    
    /// <summary>
    /// Every value belongs to exactly one of isComputerBoardConnected (CONNECTED),
    /// isComputerBoardConnecting (CONNECTING and both GPS states) and isComputerBoardDisconnected
    /// (OFF, FAILED, SKIPPED).
    /// </summary>
    public enum COMPUTER_BOARD_CONNECTION_STATUS { COMPUTER_BOARD_OFF, COMPUTER_BOARD_CONNECTING, COMPUTER_BOARD_CONNECTED, COMPUTER_BOARD_CONNECTION_FAILED, SEAMODEM_GPS_FIXING,SEAMODEM_GPS_FIXED,COMPUTER_BOARD_CONNECTION_SKIPPED }

    public void Startup()
    {
        GyroOrientation = Quaternion.identity;
        CompassOrientation = 0f;

        // Must come before any camera call, since ResetAll and the switch methods use the
        // component fetched here.
        setSonyCamera();

		// The watchdog first idles, polling once per second, until an attempt reaches CONNECTED,
		// so it does nothing until StartComputerBoard succeeds.
		new Thread (task_keepComputerBoardOn).Start ();
        

        status = ManagerStatus.Started;
    }

    public void ResetAll()
    {
        // A successful stop request clears IsExtCameraRecording, and a failed one leaves it true.
        if(IsExtCameraRecording)
        {
            SonyXV1000APICall.stoptIntervalStill((bool onResponse) =>
            {
                IsExtCameraRecording = !onResponse;   
            });
        }
    }

    void OnDestroy()
    {
        // Camera cleanup runs first. Then the board is turned off, and both board threads are told
        // to stop through their flags.
        ResetAll();

        StopComputerBoard();
    }



    public COMPUTER_BOARD_CONNECTION_STATUS ComputerBoardConnectionStatus
    {
        get
        {
            return computerBoardConnectionStatus;
        }
        private set
        {
            // Every assignment raises the event, even when the value is unchanged. The setter is
            // private, so only this class changes the state.
            computerBoardConnectionStatus = value;
            EventManager.TriggerEvent(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED);
        }
    }

    public void StartComputerBoard()
    {
        Debug.Log("Connecting to the ComputerBoard...");

        // A new attempt starts only from OFF, FAILED or SKIPPED. Connecting, GPS fix states and
        // CONNECTED are ignored.
        if (isComputerBoardDisconnected()) {
            // Set before the thread starts, so a StopComputerBoard right after this clears it.
            startingComputerBoard = true;
			new Thread (task_StartComputerBoard).Start ();
        }
        else
        {
            Debug.Log("ComputerBoard is just connected!");
        }


    }
		

    public void StopComputerBoard()
    {
        startingComputerBoard = false;
        keepComputerBoardOn = false;
        Debug.Log("Keep Computer Board On: " + keepComputerBoardOn);
        if (computerBoard != null)
        {
            // turnOFF runs on the caller's thread. If an attempt in task_StartComputerBoard is
            // still waiting on turnON, its outcome is not written to the status, because
            // startingComputerBoard is now false.
            computerBoard.turnOFF();
        }
        
        // Written to the field rather than the property, so no
        // COMPUTER_BOARD_CONNECTION_STATUS_CHANGED event is raised for this change.
        computerBoardConnectionStatus = COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_OFF;

    }
		

	public void task_keepComputerBoardOn ()
	{
        // Phase one waits, checking once a second, until an attempt succeeds. computerBoard is
        // only read after this point, and task_StartComputerBoard assigns it before it can set
        // CONNECTED.
        while (ComputerBoardConnectionStatus != COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED && keepComputerBoardOn)
        {
            Thread.Sleep(1000);
        }

		// Phase two checks the board's own status every second. Reconnects use an empty progress
		// callback and do not touch ComputerBoardConnectionStatus, so the manager stays CONNECTED
		// during them.
		while (keepComputerBoardOn) 
		{
            if (computerBoard.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.OFF) 
			{
				try 
				{
                    string result = computerBoard.turnON((string progressResult) => 
                    {
                    }) ? " Computer Board Reconnected!" : "Computer Board Reconnection FAILED!";

					Debug.Log(result);
                    Thread.Sleep(1000);

                }
				catch (Exception e) 
				{
					// An exception is logged, and the loop goes straight to the next check without
					// sleeping.
					Debug.LogError("FAILED TO CONNECT TO COMPUTER BOARD,WHAT: " + e);
				}
               
			}
            else
            {
                Thread.Sleep(1000);
            }
		}

	}

    public void skipComputerBoardConnection()
    {
        // SKIPPED counts as disconnected, so StartComputerBoard can still connect later.
        Managers.deviceManager.ComputerBoardConnectionStatus = COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_SKIPPED;
    }

    public bool isComputerBoardConnected()
    {
        return ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED;
    }

    public bool isComputerBoardConnecting()
    {
        return ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTING ||
                ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXING ||
                ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXED;
    }

    public bool isComputerBoardDisconnected()
    {
        return ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_OFF ||
                ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED ||
                ComputerBoardConnectionStatus == COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_SKIPPED;
    }

    void task_StartComputerBoard()
    {
        try
        {
            // Set before the board is created, so from here on isComputerBoardDisconnected is
            // false and repeated StartComputerBoard calls only log.
            ComputerBoardConnectionStatus = COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTING;
            
            // Each attempt builds a new board object from ixvavoSettings and replaces any earlier
            // one.
            computerBoard = Ixvavo.Core.Models.ComputerBoardFactory.createComputerBoard(Managers.projectManager.ixvavoSettings);

            // turnON returns its outcome as a bool, so this thread waits on it. Meanwhile GPS
            // progress reported through onComputerBoardProgressResponse can move the status to the
            // SEAMODEM states.
            bool result = computerBoard.turnON(onComputerBoardProgressResponse);

            if (startingComputerBoard)
            {
                // Example: true sets CONNECTED, which releases the watchdog's first loop. False
                // sets FAILED, which counts as disconnected, so StartComputerBoard may try again.
                ComputerBoardConnectionStatus = result ? COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED : COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED;
                Debug.Log(result ? " Computer Board Connected!" : "Computer Board NOT conneted");
            }
            
        }
        catch (Exception e)
        {
            // As on the normal path, an exception that arrives after StopComputerBoard is neither
            // logged nor written to the status.
            if (startingComputerBoard)
            {
                Debug.LogError("FAILED TO CONNECT TO COMPUTER BOARD,WHAT: " + e);
                ComputerBoardConnectionStatus = COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED;
            }

        }

    }

    void onComputerBoardProgressResponse(string status)
    {
        // Only the two GPS strings are mapped, and any other progress text leaves the status
        // unchanged. Both resulting states count as connecting.
        switch(status)
        {
            case "gps_fixing":
                ComputerBoardConnectionStatus = COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXING;
                break;

            case "gps_fixed":
                ComputerBoardConnectionStatus = COMPUTER_BOARD_CONNECTION_STATUS.SEAMODEM_GPS_FIXED;
                break;
        }
    }




    ////////// External Camera
    SonyCameraAPICall SonyXV1000APICall;

    bool isExtCameraInLiveview = false;
    bool isExtCameraRecording = false;

    /// <summary>
    /// One flag guards both toggles. It is set when a request goes out and cleared in its callback,
    /// and while it is set, switchLiveView and switchRecording do nothing.
    /// </summary>
    bool isSwitching = false;
  

  

    void setSonyCamera()
    {
        // The URL goes into a static field of SonyCameraAPICall, so every instance of that
        // component shares it.
        SonyCameraAPICall.actionCamera_url = Managers.projectManager.ixvavoSettings.externalCameraUrl;
        SonyXV1000APICall = Managers.dependeces.GetComponent<SonyCameraAPICall>();
    }

    public bool IsExtCameraInLiveview
    {
        get
        {
            return isExtCameraInLiveview;
        }
        set
        {
            isExtCameraInLiveview = value;
            // Raised on every set, also when the value does not change. IsExtCameraRecording does
            // the same.
            EventManager.TriggerEvent(Event.EXTERNAL_CAMERA_STATUS_CHANGED);
        }
    }

    public bool IsExtCameraRecording
    {
        get
        {
            return isExtCameraRecording;
        }
        set
        {
            isExtCameraRecording = value;
            EventManager.TriggerEvent(Event.EXTERNAL_CAMERA_STATUS_CHANGED);
        }
    }

    public void switchLiveView()
    {
        if(!isSwitching)
        {
            isSwitching = true;

            if(!IsExtCameraInLiveview)
            {
                SonyXV1000APICall.startLiveView( (bool result) =>
                {
                    // A true result from the start request means live view is now on.
                    IsExtCameraInLiveview = result;
                    isSwitching = false;

                });
            }
            else
            {
    			
                SonyXV1000APICall.stopLiveView((bool result) =>
                {
                    // A true result from the stop request means live view is now off, hence the
                    // negation. A false result leaves the flag true.
                    IsExtCameraInLiveview = !result;
                    isSwitching = false;

                });
            }
        }
    }

    public void switchRecording()
    {
        if(!isSwitching)
        {
            isSwitching = true;

            if(!IsExtCameraRecording)
            {
                // Interval shooting needs three calls in this order: shoot mode, interval "2",
                // then start. isSwitching is cleared in the last callback or where a step fails.
                SonyXV1000APICall.setShootMode("intervalstill", (bool onResponseShootMode) =>
                {
                    isSwitching = onResponseShootMode;
                    if(onResponseShootMode)
                    {
                        SonyXV1000APICall.setIntervalTime("2", (bool onResponseIntervalTime) =>
                        {
                            isSwitching = onResponseIntervalTime;
                            if(onResponseIntervalTime)
                            {
                                 SonyXV1000APICall.startIntervalStill((bool onResponse) =>
                                 {
                                    // Reached only after the shoot mode and the interval were both
                                    // accepted, so the flag becomes true only if all three steps
                                    // succeeded.
                                    IsExtCameraRecording = onResponse;
                                    isSwitching = false;
                                 });
                            }
                        }
                        , null);
                    }
                }
                , null);
                    
            }
            else
            {
                SonyXV1000APICall.stoptIntervalStill((bool onResponse) =>
                {
                    // A successful stop gives false, and a failed stop keeps the flag true.
                    IsExtCameraRecording = !onResponse;   
                    isSwitching = false;

                });
            }
        }
    }

    public void closeExternalCamera()
    {
        // Unlike switchLiveView, this neither checks nor sets isSwitching, so it can run while a
        // toggle is pending.
        if(IsExtCameraInLiveview)
        {
            SonyXV1000APICall.stopLiveView(
            (bool result) =>
            {
                IsExtCameraInLiveview = !result;
            });
        }
    }
}
