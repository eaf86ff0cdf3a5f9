using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows or hides a single alert message; it starts hidden.
/// </summary>
public class AlertPanelController : MonoBehaviour
{
    public Image backgroundImage;
    public Text statusText;

    // Start is called before the first frame update
    void Start()
    {
        //By default, alert panel is hidden
       setPanelVisible(false);
    }

    public void setAlertMessage(string message)
    {
        // Setting a message always makes the panel visible, whatever its earlier state.
        setPanelVisible(true);
        statusText.text = message;
        
    }

    public void cancelAlertMessage()
    {
        setPanelVisible(false);
    }

    private void setPanelVisible(bool visible)
    {
        backgroundImage.gameObject.SetActive(visible);
        statusText.gameObject.SetActive(visible);
    }
}
