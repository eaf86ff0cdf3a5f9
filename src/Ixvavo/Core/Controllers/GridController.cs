/*
 * Keeps this object metersBelow under the diver. Start places it at the diver's x and z and fires
 * GRID_STATUS_CHANGED; afterwards only y follows the diver, on each position event and on each
 * frame.
 */
using Ixvavo.Core.Controllers;
using UnityEngine;

namespace Ixvavo.Core.Controllers
{
    public class GridController : MonoBehaviour
    {
        //Set the desired distance from the avatar
        public int metersBelow = 1;

        void Start()
        {
            transform.position = new Vector3(Managers.environmentManager.diver.transform.position.x, Managers.environmentManager.diver.transform.position.y - metersBelow, Managers.environmentManager.diver.transform.position.z);
            EventManager.TriggerEvent(Event.GRID_STATUS_CHANGED);
        }

        void OnEnable() { EventManager.StartListening(Event.DIVER_POSITION_CHANGED, onDiverPositionChanged); }
        void OnDisable() { EventManager.StopListening(Event.DIVER_POSITION_CHANGED, onDiverPositionChanged); }


        void Update()
        {
            onDiverPositionChanged();
        }

        void onDiverPositionChanged()
        {
            // x and z keep their Start values. Example: a diver at y -12 with metersBelow 1 puts
            // the grid at y -13.
            transform.position = new Vector3(transform.position.x, Managers.environmentManager.diver.transform.position.y - metersBelow, transform.position.z);
        }


    }
}
