/*
 * Creates a dive session through the cache helper and later closes it with its elapsed duration.
 * createDiveSession starts a coroutine that marks the status as creating and passes the project
 * manager's selected place, uws and dive profile to the helper. The helper's callbacks then store
 * the returned session and set the final status. Every status change is logged and broadcast as an
 * event, so listeners can read DiveSessionCreationStatus.
 */
using Ixvavo.Core.Helpers.Cache;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiveSessionManager : MonoBehaviour, IGameManager
{
    /// <summary>
    /// Set by a successful creation and cleared by a failed one; closeDiveSession reads it.
    /// </summary>
    public DiveSession diveSession;

    public enum DIVE_SESSION_CREATION_STATUS
    {
        DIVE_SESSION_CREATING,
        DIVE_SESSION_CREATION_FAILED,
        DIVE_SESSION_CREATED
    };

    private DIVE_SESSION_CREATION_STATUS diveSessionCreationStatus;

    #region IGameManager
    public ManagerStatus status
    {
        get;
        private set;
    }
    public DIVE_SESSION_CREATION_STATUS DiveSessionCreationStatus
    {
        get
        {
            return diveSessionCreationStatus;
        }
        // Setting the property rather than the field is what logs the new value and fires
        // DIVE_SESSION_CREATION_STATUS_CHANGED; assigning the same value again still fires the
        // event.
        private set
        {
            diveSessionCreationStatus = value;
            Debug.Log(diveSessionCreationStatus);
            EventManager.TriggerEvent(Event.DIVE_SESSION_CREATION_STATUS_CHANGED);

        }
    }

    public void Startup()
    {
        status = ManagerStatus.Started;
    }

    public void ResetAll()
    {

    }
    #endregion

    public void createDiveSession()
    {
        StartCoroutine(coroutine_CreateDiveSession());
    }

    private IEnumerator coroutine_CreateDiveSession()
    {
        DiveSessionCreationStatus = DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATING;

        Device device = Device.autoBuild();
        string user_email = "sample@email.com";
        string type = "free exploration";


        // The coroutine yields nothing before ending, so the outcome arrives only through these
        // callbacks; progress messages are ignored.
        IxvavoCacheHelper.createDiveSessionInstance(user_email,
                            device,
                            Managers.projectManager.selectedPlace,
                            Managers.projectManager.selectedUws,
                            Managers.projectManager.selectedDiveProfile,
                            type,
                            (string _onProgressResponse) => {
                            },
                            (DiveSession _onSuccessResponse) => {
                                diveSession = _onSuccessResponse;
                                DiveSessionCreationStatus = DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATED;
                            },
                            (string _onErrorResponse) => {
                                // No earlier session stays current after a failed creation.
                                diveSession = null;
                                DiveSessionCreationStatus = DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATION_FAILED;
                            });
        yield break;
    }

    public void closeDiveSession()
    {
        try
        {
            if (diveSession != null)
            {
                // The duration is read in total seconds from the computer board clock just before
                // closing; any exception from this chain or the helper is logged and not rethrown,
                // so callers never see it.
                diveSession.duration = Managers.deviceManager.computerBoard.clockTimer.getTotalSeconds();
                IxvavoCacheHelper.closeDiveSessionInstance(diveSession);
            }
        }
        catch (Exception ex)
        {
            DebugLogHelper.printLog("IXVAVO-LAB4DIVE", "CANNOT CLOSE DIVE SESSION, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);

        }
    }

}
