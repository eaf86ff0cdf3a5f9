/*
 * Draws the selected dive profile's itinerary as lines through its POIs: one in the top view, a
 * wider background copy beneath it, and one in the third-person view. While enabled it listens for
 * boot-status and view-modality events. Once boot completes it fills all three renderers, and each
 * view-modality change rescales the top-view widths from the top camera's zoom. Start colours the
 * lines from the project's darker and lighter colours.
 */
using Ixvavo.Core.Models;
using UnityEngine;
using UnityEngine.Events;

public class ItineraryPoiLineController : MonoBehaviour
{
    public LineRenderer lineRendererTopView;
    public LineRenderer lineRendererTopViewBackground;
    public LineRenderer lineRendererThirdView;

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so a disabled object gets no redraws
        // or width changes.
        EventManager.StartListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        EventManager.StartListening(Event.VIEW_MODALITY_CHANGED, updateLineWidth);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        EventManager.StopListening(Event.VIEW_MODALITY_CHANGED, updateLineWidth);
    }

    // Start is called before the first frame update
    void Start()
    {
        lineRendererTopView.material.color = Managers.projectManager.darkerColor;
        lineRendererThirdView.material.color = Managers.projectManager.darkerColor;
        lineRendererTopViewBackground.material.color = Managers.projectManager.lighterColor;
    }

    private void onBootStatusChanged()
    {
        if (Managers.projectManager.BootStatus == ProjectManager.BOOT_STATUS.BOOT_COMPLETED)
            DrawItineraryPoiLine();
    }

    private void DrawItineraryPoiLine()
    {
        // All three renderers get one vertex per POI, and order_poi, which is 1-based, picks the
        // vertex. Orders must run 1 to Count with no gaps or repeats, or SetPosition goes out of
        // range or some vertices stay unset.
        lineRendererTopView.positionCount = Managers.projectManager.selectedDiveProfile.itinerary_pois.Count;
        lineRendererTopViewBackground.positionCount = Managers.projectManager.selectedDiveProfile.itinerary_pois.Count;
        lineRendererThirdView.positionCount = Managers.projectManager.selectedDiveProfile.itinerary_pois.Count;
        foreach (ItineraryPOI poi in Managers.projectManager.selectedDiveProfile.itinerary_pois)
        {
            Vector3 p1 = new Vector3(poi.x_model_coordinate, poi.y_model_coordinate, poi.z_model_coordinate);
            // Top-view points are flattened to a fixed height of 9.9, so the line sits on one
            // level whatever each POI's depth.
            Vector3 p1Top = new Vector3(poi.x_model_coordinate, 9.9f, poi.z_model_coordinate);
            lineRendererTopView.SetPosition(poi.order_poi - 1, p1Top);
            lineRendererTopViewBackground.SetPosition(poi.order_poi - 1, p1Top);
            lineRendererThirdView.SetPosition(poi.order_poi - 1, p1);
        }
        updateLineWidth();
    }

    private void updateLineWidth()
    {
        float zoom = Managers.environmentManager.topCamera.orthographicSize;
        // Width follows zoom: an orthographic size of 100 gives 0.5, so the line keeps the same
        // share of the screen at any zoom.
        float width = zoom / 200;

        lineRendererTopView.widthMultiplier = width;
        lineRendererTopView.startWidth = width;
        lineRendererTopView.endWidth = width;

        // The background line is twice as wide, so it extends past the top-view line on both
        // sides. The third-view line's width is left unchanged.
        lineRendererTopViewBackground.startWidth = (width * 2);
        lineRendererTopViewBackground.endWidth = (width * 2);

        Debug.Log("Poi Line Width changed: " + width);
    }
}
