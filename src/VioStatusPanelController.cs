/*
 * Shows the VIO tracking status and problem text on a coloured panel. The panel starts hidden and
 * appears once boot completes, if tracking is supported. Update rewrites the text every frame and
 * colours the background green while tracking with no problem, yellow while tracking with a
 * problem, and red otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class VioStatusPanelController : MonoBehaviour
{
    public Image backgroundImage;
    public Text statustext;

    private VioController vioController;

    private void OnEnable()
    {
        EventManager.StartListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
    }

    // Start is called before the first frame update
    void Start()
    {
        vioController = Managers.trackingManager.vioController;
        setPanelVisible(false);
    }

    // Update is called once per frame
    void Update()
    {
        // The checks run even while the panel is hidden. Testing vioController as a bool is
        // Unity's null check, which also treats a destroyed object as null.
        if (vioController && Managers.trackingManager.isVioSupported())
        {
            string status = vioController.getTrackingStatusString();
            string problem = vioController.getTrackingProblemString();
            statustext.text = string.Format("Vio Status: {0}\nVio Problem: {1}", status, problem);

            if (status == "Tracking")
            {
                if (problem != "None")
                {
                    backgroundImage.color = Color.yellow;
                }else
                {
                    backgroundImage.color = Color.green;
                }
            }else
            {
                backgroundImage.color = Color.red;
            }
        }
    }

    private void onBootStatusChanged()
    {
        // The panel is only ever switched on here and is never hidden again by this handler.
        if (Managers.projectManager.BootStatus == ProjectManager.BOOT_STATUS.BOOT_COMPLETED && Managers.trackingManager.isVioSupported())
            setPanelVisible(true);
    }

    private void setPanelVisible(bool visible)
    {
        backgroundImage.gameObject.SetActive(visible);
        statustext.gameObject.SetActive(visible);
    }
}
