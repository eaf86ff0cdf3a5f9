/*
 * Base for POI panels: addPoiAndClose has the subclass create its POI, then hides the panel.
 */
using UnityEngine;

public abstract class PoiPanelController : MonoBehaviour
{
    public void addPoiAndClose() {
        addPoi();
        gameObject.SetActive(false);
    }

    protected abstract void addPoi();

}
