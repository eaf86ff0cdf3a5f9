/*
 * Drives a modal panel for editing the computer board connection, the external camera URL and the
 * cloud address stored in the project's IxvavoSettings. The entry button appears when boot ends
 * (with or without network) or when the board connection fails, as reported by two EventManager
 * events. D opens the panel, and Return, Escape and Tab save, cancel or move to the next visible
 * field. Opening the panel shows stored values as placeholders over emptied fields, so a field
 * left blank keeps its stored value on save. Saving writes the edits back, persists them and asks
 * the web service manager to refresh its URLs.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvavo.Core.Helpers;
using System;
using UnityEngine.EventSystems;

public class AdvancedSettingsController : MonoBehaviour
{
    public Button advancedSettingsButton;
    public Button saveButton;
    public Button cancelButton;
    public GameObject advancedSettingsPanel;
    public GameObject background;

    public Dropdown dropdownComputerBoardType;
    public InputField computerBoardIp;
    public InputField tcpPort;
    public InputField udpPort;
    public InputField referenceN;
    public InputField referenceE;
    public InputField referenceD;
    public InputField externalCameraUrl;
    public InputField ixvavoCloudIp;

    /// <summary>
    /// Container two levels above referenceN that groups the three reference rows; shown or hidden
    /// as one unit by board type.
    /// </summary>
    private GameObject computerBoardReferencePoint;

    private IxvavoSettings ixvavoSettings;
    private EventSystem mEventSystem;

    /// <summary>
    /// Static so other code can see the panel is open; Update also uses it to decide which keys
    /// act.
    /// </summary>
    public static bool isSettingsPanelVisible = false;

    /// <summary>
    /// Raw key code 10, accepted alongside Return as a save key.
    /// </summary>
    private KeyCode BugReturn = (KeyCode)10;

    void Awake()
    {
        // Hiding skips updateSettings, so nothing reads ixvavoSettings before Start assigns it.
        setAdvancedSettingsPanelVisible(false);
        setInputFieldsParameters();                
        // Stays hidden until a boot or connection event enables it.
        advancedSettingsButton.gameObject.SetActive(false);

        //Reference Point handling
        referenceN.readOnly = true;
        referenceE.readOnly = true;
        referenceD.readOnly = true;

        // setActive hides single rows through a field's direct parent; the reference rows are
        // hidden together through this grandparent instead.
        computerBoardReferencePoint = referenceN.transform.parent.parent.gameObject;
    }
    
    void OnEnable()
    {
        // Paired with OnDisable so a disabled controller receives no events.
        EventManager.StartListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
    }

    void OnDisable()
    {
        EventManager.StopListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
    }

    private void onBootStatusChanged()
    {
        // Offline boot and completed boot both offer the button; every other boot state hides it.
        switch (Managers.projectManager.BootStatus)
        {
            case ProjectManager.BOOT_STATUS.NO_NETWORK_CONNECTION:
            case ProjectManager.BOOT_STATUS.BOOT_COMPLETED:
                advancedSettingsButton.gameObject.SetActive(true);
                break;
            default:
                advancedSettingsButton.gameObject.SetActive(false);
                break;
        }
    }

    private void onComputerBoardConnectionStatusChanged()
    {
        // Any other connection status, success included, hides the button, so whichever of the two
        // events arrives last decides visibility.
        switch (Managers.deviceManager.ComputerBoardConnectionStatus)
        {
            case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED:
                advancedSettingsButton.gameObject.SetActive(true);
                break;
            default:
                advancedSettingsButton.gameObject.SetActive(false);
                break;
        }
    }

    void Start()
    {
        mEventSystem = EventSystem.current;
        ixvavoSettings = Managers.projectManager.ixvavoSettings;
        advancedSettingsButton.onClick.AddListener(onClickAdvancedSettingsButton);
        saveButton.onClick.AddListener(onClickSaveButton);
        cancelButton.onClick.AddListener(onClickCancelButton);
        dropdownComputerBoardType.onValueChanged.AddListener(onDropdownValueChanged);
        // The dropdown index is cast directly to COMPUTER_BOARD_TYPE, so these strings must be
        // appended in enum order.
        dropdownComputerBoardType.AddOptions(ixvavoSettings.computerBoardTypeStrings);
    }

    void Update()
    {
        if (Input.anyKeyDown)
        {
            // Opens only while the button is offered and the panel is closed, so typing D inside
            // an open panel does nothing here.
            if (Input.GetKeyDown(KeyCode.D) && 
                advancedSettingsButton.gameObject.activeSelf && 
                !isSettingsPanelVisible)
            {
                onClickAdvancedSettingsButton();
            }            
            if (isSettingsPanelVisible)
            {
                if ((Input.GetKeyDown(KeyCode.Return)) || (Input.GetKeyDown(BugReturn)))
                {
                    onClickSaveButton();
                }
                else if (Input.GetKeyDown(KeyCode.Escape))
                {
                    onClickCancelButton();
                }
                else if (Input.GetKeyDown(KeyCode.Tab))
                {
                    selectNextField();
                }
            }

        }
    }

    private void selectNextField()
    {
        // Tab order is the chain of right-navigation links starting from the currently selected
        // control.
        Selectable nextSelectable = mEventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight();
        // Rows hidden for the board type or the edition stay in the ring: skip their fields.
        while (nextSelectable != null && !nextSelectable.gameObject.activeInHierarchy)
            nextSelectable = nextSelectable.FindSelectableOnRight();
        if (nextSelectable != null)
        {
            InputField inputfield = nextSelectable.GetComponent<InputField>();
            if (inputfield != null)
                inputfield.OnPointerClick(new PointerEventData(mEventSystem));  //if it's an input field, also set the text caret
            mEventSystem.SetSelectedGameObject(nextSelectable.gameObject, new BaseEventData(mEventSystem));
        }
    }

    private void onDropdownValueChanged(int index)
    {
        // Index cast straight to the enum.
        IxvavoSettings.COMPUTER_BOARD_TYPE selectedOption = (IxvavoSettings.COMPUTER_BOARD_TYPE)index;
        
        Debug.Log("Dropdown Value Changed: " + selectedOption + " [" + ixvavoSettings.computerBoardTypeStrings[index] + "]");

        // Every row is shown first and the switch then hides what the chosen type does not use, so
        // changing type restores earlier hidden rows.
        setActive(computerBoardIp, true);
        setActive(tcpPort, true);
        setActive(udpPort, true);
        computerBoardReferencePoint.SetActive(true);
        switch (selectedOption)
        {
            
            case IxvavoSettings.COMPUTER_BOARD_TYPE.SEATRAC:
                break;
                

            case IxvavoSettings.COMPUTER_BOARD_TYPE.SEAMODEM:
                break;
            case IxvavoSettings.COMPUTER_BOARD_TYPE.EVOLOGICS:
                break;
                
            case IxvavoSettings.COMPUTER_BOARD_TYPE.WSENSE:
                // WSENSE uses no UDP port and no reference point.
                setActive(udpPort, false);
                computerBoardReferencePoint.SetActive(false);
                break;

        }
    }

    void onClickAdvancedSettingsButton()
    {
        setAdvancedSettingsPanelVisible(true);
    }

    void onClickSaveButton()
    {
        saveSettings();
        setAdvancedSettingsPanelVisible(false);
    }

    void onClickCancelButton()
    {
        setAdvancedSettingsPanelVisible(false);
    }

    void setAdvancedSettingsPanelVisible(bool visible)
    {
        isSettingsPanelVisible = visible;
        // Refreshed on every open, so placeholders show the stored values and text typed before a
        // cancel is discarded.
        if (visible)
            updateSettings();
        advancedSettingsPanel.SetActive(visible);
        background.SetActive(visible);
    }

    private void updateSettings()
    {
        // Assigning a different value fires onValueChanged, which re-shows the rows for that board
        // type before the project check below.
        dropdownComputerBoardType.value = (int)ixvavoSettings.computerBoardType;
        clearSettings();
        setActualValueOfSetting(computerBoardIp, ixvavoSettings.computerBoardIp);
        setActualValueOfSetting(tcpPort, ixvavoSettings.computerBoardTcpPort.ToString());
        setActualValueOfSetting(udpPort, ixvavoSettings.computerBoardUdpPort.ToString());
        // The stored point is shown as N, E, D from Unity's (x, y, z) as N = z, E = x, D = -y; for
        // example (2, 5, 7) shows N 7, E 2, D -5.
        setActualValueOfSetting(referenceN, ixvavoSettings.computerBoardReferencePoint.z.ToString());
        setActualValueOfSetting(referenceE, ixvavoSettings.computerBoardReferencePoint.x.ToString());
        setActualValueOfSetting(referenceD, (-ixvavoSettings.computerBoardReferencePoint.y).ToString());        
        setActualValueOfSetting(externalCameraUrl, ixvavoSettings.externalCameraUrl);
        setActualValueOfSetting(ixvavoCloudIp, ixvavoSettings.ixvavoCloudIp);
        // For these three project types the camera URL row is hidden; nothing in this class shows
        // it again.
        switch (Managers.projectManager.projectType)
        {
            case ProjectManager.PROJECT_TYPES.TELDERIA:
            case ProjectManager.PROJECT_TYPES.CALSAZO:
            case ProjectManager.PROJECT_TYPES.FENRODOR:
                setActive(externalCameraUrl, false);
                break;
            default:
                break;
        }
    }

    void clearSettings()
    {
        // The reference fields are not cleared here; they are read-only.
        computerBoardIp.text = ""; 
        tcpPort.text = "" ;
        udpPort.text = "" ;
        externalCameraUrl.text = "";
        ixvavoCloudIp.text = "";
    }

    void setActualValueOfSetting(InputField mInputField, string value)
    {
         // The stored value goes into the placeholder, not the text, so an untouched field has
         // empty text and saveSettings leaves that setting as it is.
         mInputField.placeholder.GetComponent<Text>().text = value;
    }

    private void setInputFieldsParameters()
    {        
        // IntegerNumber still allows a leading minus; for ports the range checks in saveSettings
        // reject it.
        InputField.ContentType mContentType = InputField.ContentType.IntegerNumber;
        tcpPort.contentType = mContentType;
        udpPort.contentType = mContentType;
        referenceN.contentType = mContentType;
        referenceE.contentType = mContentType;
        referenceD.contentType = mContentType;
        // Five digits cover every port up to 65535; saveSettings refuses larger five digit
        // numbers.
        tcpPort.characterLimit = 5;
        udpPort.characterLimit = 5;
    }

    void saveSettings()
    {
        // The board type is saved unconditionally, unlike the text fields.
        ixvavoSettings.computerBoardType = (IxvavoSettings.COMPUTER_BOARD_TYPE)dropdownComputerBoardType.value;
        // Empty text means untouched, so the stored value stays.
        if (computerBoardIp.text != "")
            ixvavoSettings.computerBoardIp = computerBoardIp.text;
        // A port that does not parse or lies outside 1..65535 keeps the stored one.
        if (tcpPort.text != "" && Int32.TryParse(tcpPort.text, out int tcp) && tcp > 0 && tcp <= 65535)
            ixvavoSettings.computerBoardTcpPort = tcp;
        if (udpPort.text != "" && Int32.TryParse(udpPort.text, out int udp) && udp > 0 && udp <= 65535)
            ixvavoSettings.computerBoardUdpPort = udp;        
        if (externalCameraUrl.text != "")
            ixvavoSettings.externalCameraUrl = externalCameraUrl.text;
        if (ixvavoCloudIp.text != "")
            ixvavoSettings.ixvavoCloudIp = ixvavoCloudIp.text;

        // Runs after every field is written, so both this call and the URL refresh see the full
        // set of edits.
        ixvavoSettings.saveSettings();

        Managers.webServiceManager.updateWebServiceURLs();
    }

    void setActive(Component component, bool active)
    {
        // Hides the field's direct parent, taking the whole row with it.
        component.gameObject.transform.parent.gameObject.SetActive(active);        
    }
}
