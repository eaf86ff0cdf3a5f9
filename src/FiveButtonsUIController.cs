/*
 * Drives a column of on-screen buttons whose icon, label, enabled state and behaviour all come
 * from a table of menus, each menu holding five button actions in slot order. Start creates the
 * buttons from a prefab, fills the menu tables (with per-project replacements), loads one sprite
 * and one label per action, wires each button's click to doAction with its slot index, and shows
 * the waiting menu. doAction looks up what the pressed slot means in the current menu, calls the
 * relevant manager or panel, and often switches menu through showMenu, which keeps a single step
 * of history. updateMenu redraws every slot and rewrites toggle entries in the current menu to
 * match live manager state. It also runs whenever a status event subscribed in OnEnable fires,
 * while boot, board-connection and calibration events can pick a whole new menu instead.
 */
using Ixvavo.Core.Helpers.Misc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Works as a Unity component: the buttons it creates are parented under its own GameObject, and it
/// reaches the managers through the static Managers accessors.
/// </summary>
public class FiveButtonsUIController : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector and read only by initButtons, which turns them into an integer scale
    /// and from that the virtual button size and spacing.
    /// </summary>
    public int displayPixels = 1536;
    public int displayHeight = 149;
    public int physicalButtonHeight = 8;
    public int physicalButtonSpacing = 8;
    /// <summary>
    /// Derived in initButtons as physicalButtonHeight times the integer scale; no other code in the
    /// class writes it.
    /// </summary>
    private int virtualButtonPixels;
    private int virtualButtonSpacing;
    /// <summary>
    /// How many buttons initButtons creates. addListeners, doAction and updateMenu all use the
    /// button index directly as an index into the current menu, and every menu table holds five
    /// entries, so this value must not exceed five.
    /// </summary>
    public int numberOfButtons = 5;
    /// <summary>
    /// Filled by initButtons during Start and null before that; addListeners and updateMenu iterate
    /// over it, and its length sets how many menu entries are drawn.
    /// </summary>
    public Button[] buttons { get; private set; }
    /// <summary>
    /// Each instance needs a Button component, a Text somewhere below it, at least three Image
    /// components in its hierarchy and at least three direct children, because updateMenu and
    /// setButtonEnabled pick the icon image and the disabled overlay by position.
    /// </summary>
    public GameObject buttonPrefab;

    /// <summary>
    /// Receives the action's sprite when doAction opens a panel, and exposes the sub-controllers
    /// that the POI, scroll, dive-profile and tablet-camera actions call into.
    /// </summary>
    public PanelsController panelsController;
    /// <summary>
    /// Opened, zoomed and driven by the calibration actions in doAction; BACK_TO_MAIN also closes
    /// its panel, whichever menu the press came from.
    /// </summary>
    public ReferencePointCalibrationController referencePointCalibrationController;

    private EnvironmentManager environmentManager;


    /// <summary>
    /// Every value a button slot can hold. Its integer value indexes the sprites and labels arrays,
    /// so NUMBER_OF_ACTIONS must stay last to size them. Pairs and groups such as GRID_ON/GRID_OFF,
    /// AR_PAST/AR_PRESENT or the three tracking values are alternative faces of one control:
    /// doAction treats them alike and updateMenu picks which one is shown.
    /// </summary>
    private enum ButtonAction 
    {
        OPEN_VIEW_MENU,
        OPEN_POI_TYPE_MENU,
        OPEN_OTHER_MENU,
        OPEN_SKETCH_PANEL,
        OPEN_TEXT_PANEL,
        OPEN_PHOTO_PANEL,
        OPEN_POI_INFO_MENU,
        OPEN_CAMERA_PANEL,
        OPEN_EXT_CAM_PANEL,
        TOP_VIEW,
        THIRD_PERSON_VIEW,
        ZOOM_IN,
        ZOOM_OUT,
        RESET_VIEW,
        GRID_ON,
        GRID_OFF,
        LINE_TRACKING_ON,
        LINE_TRACKING_OFF,
        EXIT,
        BACK_TO_MAIN,
        RESTART_SESSION,
        CONFIRM_EXIT,
        ADD_POI,
        CANCEL_POI_ADDING,
        CB_CONNECTED,
        CB_DISCONNECTED,
        START_LIVEVIEW,
        STOP_LIVEVIEW,
        START_RECORDING,
        STOP_RECORDING,
        QUIT_EXT_CAMERA,
        AR_PAST,
        AR_PRESENT,
        SCROLL_UP_POI_TEXT,
        SCROLL_DOWN_POI_TEXT,
        LANG_IT,
        LANG_EN,
        LANG_GR,
        LANG_HR,
        CHECK_CONNECTION,
        CONTINUE_BOOT,
        SCROLL_UP_UWS_DP,
        SCROLL_DOWN_UWS_DP,
        CONFIRM_UWS,
        BACK_TO_UWS,
        CONFIRM_DP,
        SHOOT_PICTURE,
        RETRY_CB_CONNECTION,
        SKIP_CB_CONNECTION,
        OPEN_CALIBR_PANEL,
        OPEN_MOVE_PIN_MENU,
        ZOOM_IN_CALIBR,
        ZOOM_OUT_CALIBR,
        OPEN_CONFIRM_CALIBR_MENU,
        START_CALIBRATION,
        CANCEL_CALIBRATION,
        GET_REF_POINT,
        MOVE_PIN_UP,
        MOVE_PIN_DOWN,
        MOVE_PIN_LEFT,
        MOVE_PIN_RIGHT,
        BACK_TO_CALIBRATION,
        ACOUSTIC_TRACKING,
        VIO_TRACKING,
        HYBRID_TRACKING,
        START_NAV,
        VIO_ENABLED,
        VIO_DISABLED,
        BACK_FROM_EXIT,
        OPEN_MESSAGING,
        RESTART_IXVAVO,
        /// <summary>
        /// Marks an empty slot: updateMenu disables it, its label is empty and doAction only logs a
        /// press.
        /// </summary>
        NO_ACTION,
        /// <summary>
        /// Count of the real actions, not an action itself; initAllSprites and initAllLabels loop
        /// strictly below it.
        /// </summary>
        NUMBER_OF_ACTIONS
    }

    /// <summary>
    /// Indexes the menus table. PREVIOUS_MENU has no table entry and is never stored: showMenu
    /// treats it as a request to restore the menu shown before. NUMBER_OF_MENUS must stay last
    /// because it sizes the table.
    /// </summary>
    private enum MenuID
    {
        MAIN_MENU,
        VIEW_MODALITY_MENU,
        OTHER_MENU,
        POI_TYPE_MENU,
        ADD_POI_MENU,
        EXT_CAMERA_MENU,
        CONFIRM_EXIT_MENU,
        CAMERA_PANEL_MENU,
        POI_INFO_MENU,
        UWS_SELECTION_MENU,
        DP_SELECTION_MENU,
        WAITING_MENU,
        NO_CONNECTION_MENU,
        CALIBRATION_MENU,
        MOVE_CALIBRATION_PIN,
        CONFIRM_CALIBR_MENU,
        CANCEL_CALIBR_MENU,
        CB_CONNNECTION_FAIL,
        START_NAV,
        PREVIOUS_MENU,
        NUMBER_OF_MENUS
    }

    /// <summary>
    /// Jagged table of menus filled by initMenus. showMenu hands out the stored arrays themselves,
    /// so the toggle faces written by updateMenu persist in the table and a menu reopened later
    /// still carries the faces it last showed until the next redraw replaces them.
    /// </summary>
    private ButtonAction[][] menus = new ButtonAction[(int)MenuID.NUMBER_OF_MENUS][];
    /// <summary>
    /// Lookup tables indexed by (int)ButtonAction and filled once in Start; updateMenu reads both
    /// for each slot, and doAction passes the sprite on to the panels it opens.
    /// </summary>
    private Sprite[] sprites = new Sprite[(int)ButtonAction.NUMBER_OF_ACTIONS];
    private string[] labels = new string[(int)ButtonAction.NUMBER_OF_ACTIONS];

    /// <summary>
    /// The menu array the buttons currently show. doAction reads it at click time, so the same
    /// button index triggers a different action in each menu.
    /// </summary>
    private ButtonAction[] actualMenu;
    /// <summary>
    /// The menu that was current before the last showMenu call with a real ID. It is a single slot,
    /// so history is one step deep.
    /// </summary>
    private ButtonAction[] previousMenu;

    /// <summary>
    /// Prefix of a path under a Resources folder; initAllSprites appends each sprite's file name,
    /// giving paths such as ui/96px/icons8-eye-96.
    /// </summary>
    private string basePath = "ui/96px/";

	void Awake () 
    {
    }

    /// <summary>
    /// The order of these calls matters. initButtons must come before addListeners and before the
    /// first redraw, both of which iterate over buttons. initMenus, initAllSprites and
    /// initAllLabels must run before showMenu, whose redraw reads the menu, sprite and label
    /// tables. initMenus also reads Managers.projectManager, so the managers have to be ready by
    /// the time Start runs.
    /// </summary>
    private void Start()
    {
        // Cached for the zoom and view-switch cases in doAction; the other cases go through
        // Managers.environmentManager directly.
        environmentManager = Managers.environmentManager;


        initButtons();

        initMenus();

        initAllSprites();
        initAllLabels();

        addListeners();

        // Opens on the waiting menu, whose only live slot is Quit; boot status events then move
        // the UI on through onBootStatusChanged.
        showMenu(MenuID.WAITING_MENU);
    }

    /// <summary>
    /// Unity calls OnEnable before Start, and the handlers subscribed here use the buttons and menu
    /// tables that Start builds. Status events that only change a toggle go to updateMenu for a
    /// redraw, while boot, board-connection and calibration events go to handlers that may choose a
    /// different menu.
    /// </summary>
    private void OnEnable()
    {
        EventManager.StartListening(Event.GRID_STATUS_CHANGED, updateMenu);
        EventManager.StartListening(Event.VIEW_MODALITY_CHANGED, updateMenu);
        EventManager.StartListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        EventManager.StartListening(Event.EXTERNAL_CAMERA_STATUS_CHANGED, updateMenu);
        EventManager.StartListening(Event.AR_STATUS_CHANGED, updateMenu);
        EventManager.StartListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        EventManager.StartListening(Event.ACTUAL_CLOSER_POI_CHANGED, updateMenu);
        EventManager.StartListening(Event.DIVE_SESSION_CREATION_STATUS_CHANGED, onDiveSessionCreationStatusChanged);
        EventManager.StartListening(Event.DIVER_LINE_TRACKING_STATUS_CHANGED, updateMenu);
        EventManager.StartListening(Event.REFERENCE_POINT_CALIBRATION_COMPLETED, onReferencePointCalibrationCompleted);
        EventManager.StartListening(Event.TRACKING_MODE_CHANGED, updateMenu);
    }

    /// <summary>
    /// Removes every handler added in OnEnable, one for one, so a disabled or destroyed controller
    /// stops receiving these events.
    /// </summary>
    private void OnDisable()
    {
        EventManager.StopListening(Event.GRID_STATUS_CHANGED, updateMenu);
        EventManager.StopListening(Event.VIEW_MODALITY_CHANGED, updateMenu);
        EventManager.StopListening(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED, onComputerBoardConnectionStatusChanged);
        EventManager.StopListening(Event.EXTERNAL_CAMERA_STATUS_CHANGED, updateMenu);
        EventManager.StopListening(Event.AR_STATUS_CHANGED, updateMenu);
        EventManager.StopListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        EventManager.StopListening(Event.ACTUAL_CLOSER_POI_CHANGED, updateMenu);
        EventManager.StopListening(Event.DIVE_SESSION_CREATION_STATUS_CHANGED, onDiveSessionCreationStatusChanged);
        EventManager.StopListening(Event.DIVER_LINE_TRACKING_STATUS_CHANGED, updateMenu);

        EventManager.StopListening(Event.REFERENCE_POINT_CALIBRATION_COMPLETED, onReferencePointCalibrationCompleted);
        EventManager.StopListening(Event.TRACKING_MODE_CHANGED, updateMenu);
    }

    private void addListeners()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // The copy is required: a lambda inside a for loop captures the loop variable itself,
            // so without it every listener would see the final value of i, which equals
            // numberOfButtons, and doAction would index past the end of the menu.
            int _buttonID = i;
            buttons[i].onClick.AddListener(() => doAction(_buttonID));
        }
    }

    private void initButtons()
    {
        // Integer division: with the default values 1536 / 149 gives 10 rather than about 10.3, so
        // an 8-unit button becomes 8 * 10 = 80 virtual pixels and the 8-unit spacing also becomes
        // 80.
        var buttonsScale = displayPixels / displayHeight;
        virtualButtonPixels = physicalButtonHeight * buttonsScale;
        virtualButtonSpacing = physicalButtonSpacing * buttonsScale;

        var buttonsParentTransform = this.gameObject.transform;
        // Clears whatever children this object already has. Destroy takes effect at the end of the
        // frame, so removing objects inside this foreach does not disturb the iteration, and the
        // old children still exist alongside the new ones until that frame ends.
        foreach (Transform child in buttonsParentTransform)
        {
            Destroy(child.gameObject);
        }

        buttons = new Button[numberOfButtons];
        for (int i = 0; i < numberOfButtons; i++)
        {
            // Creation order sets the slot index: buttons[0] shows and triggers the first entry of
            // every menu, buttons[4] the last.
            GameObject newButton = Instantiate(buttonPrefab, buttonsParentTransform);
            buttons[i] = newButton.GetComponent<Button>();
        }
    }

    /// <summary>
    /// Each menu lists its actions in slot order, slot 0 first. The defaults are written first and
    /// the project-type switch below overwrites only the menus it names, so for example TELDERIA
    /// replaces just MAIN_MENU and keeps every other default.
    /// </summary>
    private void initMenus()
    {
        // Default main menu; slot 3 is empty and therefore disabled by updateMenu.
        menus[(int) MenuID.MAIN_MENU] = new ButtonAction[5]
        {
            ButtonAction.OPEN_VIEW_MENU,
            ButtonAction.OPEN_POI_TYPE_MENU,
            ButtonAction.OPEN_OTHER_MENU,
            ButtonAction.NO_ACTION,
            ButtonAction.EXIT
        };

        menus[(int) MenuID.VIEW_MODALITY_MENU] = new ButtonAction[5]
        {
            ButtonAction.TOP_VIEW,
            ButtonAction.ZOOM_IN,
            ButtonAction.ZOOM_OUT,
            ButtonAction.RESET_VIEW,
            ButtonAction.BACK_TO_MAIN
        };

        // GRID_OFF, LINE_TRACKING_OFF and CB_DISCONNECTED are only initial faces: the first redraw
        // rewrites each to the entry that matches the current grid, path-tracking and
        // board-connection state.
        menus[(int) MenuID.OTHER_MENU] = new ButtonAction[5]
        {
            ButtonAction.OPEN_EXT_CAM_PANEL,
            ButtonAction.GRID_OFF,
            ButtonAction.LINE_TRACKING_OFF,
            ButtonAction.CB_DISCONNECTED,
            ButtonAction.BACK_TO_MAIN
        };

        menus[(int) MenuID.POI_TYPE_MENU] = new ButtonAction[5]
        {   
            ButtonAction.OPEN_SKETCH_PANEL,
            ButtonAction.OPEN_TEXT_PANEL,
            ButtonAction.OPEN_PHOTO_PANEL,
            ButtonAction.NO_ACTION,
            ButtonAction.BACK_TO_MAIN
        };

        // Shown while a POI panel is open; Save and Cancel both return to the POI type menu, and
        // the three empty slots are disabled.
        menus[(int) MenuID.ADD_POI_MENU] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.ADD_POI,
            ButtonAction.CANCEL_POI_ADDING,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION            
        };

        // START_LIVEVIEW and START_RECORDING are starting faces that updateMenu swaps to their
        // STOP counterparts while the external camera is in live view or recording.
        menus[(int) MenuID.EXT_CAMERA_MENU] = new ButtonAction[5]
        {
            ButtonAction.START_LIVEVIEW,
            ButtonAction.START_RECORDING,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.QUIT_EXT_CAMERA
        };

         // Reached from EXIT. BACK_FROM_EXIT asks showMenu for PREVIOUS_MENU, so the user returns
         // to whichever menu was showing when Quit was pressed.
         menus[(int) MenuID.CONFIRM_EXIT_MENU] = new ButtonAction[5]
        {
            ButtonAction.CONFIRM_EXIT,
            ButtonAction.RESTART_IXVAVO,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.BACK_FROM_EXIT
            
        };

        // Shown with the tablet camera panel; Shoot calls the panel's shoot and leaves the menu
        // unchanged.
        menus[(int) MenuID.CAMERA_PANEL_MENU] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.SHOOT_PICTURE,
            ButtonAction.BACK_TO_MAIN
        };

        // LANG_EN is rewritten by updateMenu to whichever language entry matches the current
        // setting, so slot 1 always shows the active language.
        menus[(int) MenuID.POI_INFO_MENU] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.LANG_EN,
            ButtonAction.SCROLL_UP_POI_TEXT,
            ButtonAction.SCROLL_DOWN_POI_TEXT,
            ButtonAction.BACK_TO_MAIN
        };

        // Shown for NO_NETWORK_CONNECTION. Retry and Continue both switch to the waiting menu
        // before calling into the project manager.
        menus[(int) MenuID.NO_CONNECTION_MENU] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.CHECK_CONNECTION,
            ButtonAction.CONTINUE_BOOT,
            ButtonAction.EXIT
        };

        // UWS and DP selection share the scroll actions, which both go to
        // diveProfileSelectionPanelController; Select here advances to the DP menu and Back there
        // returns to this one.
        menus[(int) MenuID.UWS_SELECTION_MENU] = new ButtonAction[5]
        {
            ButtonAction.CONFIRM_UWS,
            ButtonAction.SCROLL_UP_UWS_DP,
            ButtonAction.SCROLL_DOWN_UWS_DP,
            ButtonAction.NO_ACTION,
            ButtonAction.EXIT
        };

        menus[(int) MenuID.DP_SELECTION_MENU] = new ButtonAction[5]
        {
            ButtonAction.CONFIRM_DP,
            ButtonAction.SCROLL_UP_UWS_DP,
            ButtonAction.SCROLL_DOWN_UWS_DP,
            ButtonAction.BACK_TO_UWS,
            ButtonAction.EXIT
        };

        menus[(int) MenuID.WAITING_MENU] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.EXIT
        };

        // Calibration flow: Move opens the pin menu, Confirm opens the confirm menu, and Back
        // returns to main while closing the calibration panel.
        menus[(int) MenuID.CALIBRATION_MENU] = new ButtonAction[5]
        {
            ButtonAction.OPEN_MOVE_PIN_MENU,
            ButtonAction.ZOOM_IN_CALIBR,
            ButtonAction.ZOOM_OUT_CALIBR,
            ButtonAction.OPEN_CONFIRM_CALIBR_MENU,
            ButtonAction.BACK_TO_MAIN
        };

        menus[(int) MenuID.MOVE_CALIBRATION_PIN] = new ButtonAction[5]
        {
            ButtonAction.MOVE_PIN_UP,
            ButtonAction.MOVE_PIN_DOWN,
            ButtonAction.MOVE_PIN_LEFT,
            ButtonAction.MOVE_PIN_RIGHT,
            ButtonAction.BACK_TO_CALIBRATION
        };

        menus[(int) MenuID.CONFIRM_CALIBR_MENU] = new ButtonAction[5]
        {
            ButtonAction.START_CALIBRATION,
            ButtonAction.GET_REF_POINT,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.BACK_TO_CALIBRATION
        };

        // Shown while a calibration runs. It is left either through Cancel, which stops the
        // calibration, or through onReferencePointCalibrationCompleted.
        menus[(int) MenuID.CANCEL_CALIBR_MENU] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.CANCEL_CALIBRATION
        };

        // Shown by onComputerBoardConnectionStatusChanged when the board connection fails.
        menus[(int) MenuID.CB_CONNNECTION_FAIL] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.SKIP_CB_CONNECTION,
            ButtonAction.RETRY_CB_CONNECTION,
            ButtonAction.EXIT
        };

        // Shown once the board is connected or its connection has been skipped; Start then closes
        // the panels and reports boot completion.
        menus[(int) MenuID.START_NAV] = new ButtonAction[5]
        {
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.NO_ACTION,
            ButtonAction.START_NAV,
            ButtonAction.EXIT
        };

        // Per-project layouts. Each replacement is a fresh array, so nothing from the default menu
        // it replaces carries over; GARBERO, CALSAZO and any project type without a case keep all
        // the defaults.
        switch (Managers.projectManager.projectType)
        {
            case ProjectManager.PROJECT_TYPES.GARBERO:
                break;

            case ProjectManager.PROJECT_TYPES.CALSAZO:
                break;

            case ProjectManager.PROJECT_TYPES.FENRODOR:
                // ACOUSTIC_TRACKING and AR_PRESENT are toggle faces that updateMenu rewrites to
                // the current tracking mode and AR state. This OTHER_MENU has no grid or board
                // slot, and its exit lives in slot 3.
                menus[(int)MenuID.MAIN_MENU] = new ButtonAction[5]
                {
                    ButtonAction.OPEN_VIEW_MENU,
                    ButtonAction.OPEN_POI_INFO_MENU,
                    ButtonAction.ACOUSTIC_TRACKING,
                    ButtonAction.AR_PRESENT,
                    ButtonAction.OPEN_OTHER_MENU
                };

                menus[(int) MenuID.OTHER_MENU] = new ButtonAction[5]
                {
                    ButtonAction.OPEN_CAMERA_PANEL,
                    ButtonAction.OPEN_CALIBR_PANEL,
                    ButtonAction.LINE_TRACKING_OFF,
                    ButtonAction.EXIT,
                    ButtonAction.BACK_TO_MAIN
                };

                // Adds the VIO debug toggle at slot 2; VIO_DISABLED is only the initial face and
                // the redraw replaces it according to VioDisabledForDebug.
                menus[(int) MenuID.START_NAV] = new ButtonAction[5]
                {
                    ButtonAction.NO_ACTION,
                    ButtonAction.NO_ACTION,
                    ButtonAction.VIO_DISABLED,
                    ButtonAction.START_NAV,
                    ButtonAction.EXIT
                };

                break;

            case ProjectManager.PROJECT_TYPES.GARSATIA:
                menus[(int)MenuID.MAIN_MENU] = new ButtonAction[5]
                {
                    ButtonAction.OPEN_VIEW_MENU,
                    ButtonAction.OPEN_POI_INFO_MENU,
                    ButtonAction.OPEN_CAMERA_PANEL,
                    ButtonAction.OPEN_CALIBR_PANEL,
                    ButtonAction.EXIT
                };

                break;

            case ProjectManager.PROJECT_TYPES.JALVILIO:
                menus[(int)MenuID.MAIN_MENU] = new ButtonAction[5]
                {
                    ButtonAction.OPEN_VIEW_MENU,
                    ButtonAction.OPEN_POI_INFO_MENU,
                    ButtonAction.OPEN_CAMERA_PANEL,
                    ButtonAction.AR_PRESENT,
                    ButtonAction.OPEN_OTHER_MENU
                };

                menus[(int)MenuID.OTHER_MENU] = new ButtonAction[5]
                {
                    ButtonAction.GRID_OFF,
                    ButtonAction.LINE_TRACKING_OFF,
                    ButtonAction.OPEN_CALIBR_PANEL,
                    ButtonAction.EXIT,
                    ButtonAction.BACK_TO_MAIN
                };

                break;

            case ProjectManager.PROJECT_TYPES.TELDERIA:
                // EXIT appears in both slot 1 and slot 4, and both open the confirm-exit menu.
                menus[(int)MenuID.MAIN_MENU] = new ButtonAction[5]
                {
                    ButtonAction.OPEN_VIEW_MENU,
                    ButtonAction.EXIT,
                    ButtonAction.OPEN_CAMERA_PANEL,
                    ButtonAction.OPEN_MESSAGING,
                    ButtonAction.EXIT
                };

                break;
        }

    }

    /// <summary>
    /// Resolves one sprite per action by loading basePath plus a file name from Resources. Several
    /// actions share a file; all four language actions, for instance, use the translation icon.
    /// Resources.Load returns null when no asset matches the path, so a misspelt name leaves that
    /// slot without a sprite instead of throwing.
    /// </summary>
    private void initAllSprites()
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            var spriteName = "";
            switch ((ButtonAction) i)
            {
                case ButtonAction.OPEN_VIEW_MENU:         spriteName = "icons8-eye-96"; break;
                case ButtonAction.TOP_VIEW:               spriteName = "icons8-north-direction-96"; break;
                case ButtonAction.THIRD_PERSON_VIEW:      spriteName = "icons8-virtual-reality-96"; break; 
                case ButtonAction.ZOOM_IN:                spriteName = "outline_zoom_in_white_48dp"; break;
                case ButtonAction.ZOOM_OUT:               spriteName = "outline_zoom_out_white_48dp"; break;
                case ButtonAction.RESET_VIEW:             spriteName = "icons8-place-marker-96"; break;
                case ButtonAction.OPEN_POI_TYPE_MENU:     spriteName = "outline_add_location_white_48dp"; break;
                case ButtonAction.OPEN_SKETCH_PANEL:      spriteName = "icons8-pencil-drawing-96"; break;
                case ButtonAction.OPEN_TEXT_PANEL:        spriteName = "icons8-add-text-96"; break;
                case ButtonAction.OPEN_PHOTO_PANEL:       spriteName = "outline_add_a_photo_white_48dp"; break;
                case ButtonAction.OPEN_EXT_CAM_PANEL:     spriteName = "icons8-compact-camera-96"; break;
                case ButtonAction.OPEN_OTHER_MENU:        spriteName = "icons8-more-96"; break;
                case ButtonAction.GRID_ON:                spriteName = "icons8-grid_show-96"; break;
                case ButtonAction.GRID_OFF:               spriteName = "icons8-grid_hide-96"; break;
                case ButtonAction.LINE_TRACKING_ON:       spriteName = "icons8-polyline_show-96"; break;
                case ButtonAction.LINE_TRACKING_OFF:      spriteName = "icons8-polyline_hide-96"; break;
                case ButtonAction.BACK_TO_MAIN:           spriteName = "icons8-return-96"; break;
                case ButtonAction.ADD_POI:                spriteName = "icons8-save-close-96"; break;
                case ButtonAction.CANCEL_POI_ADDING:      spriteName = "icons8-clear-symbol-96"; break;
                case ButtonAction.EXIT:                   spriteName = "icons8-shutdown-96"; break;
                case ButtonAction.RESTART_SESSION:        spriteName = "icons8-restart-96"; break;
                case ButtonAction.CONFIRM_EXIT:           spriteName = "icons8-shutdown-96"; break;
                case ButtonAction.CB_CONNECTED:           spriteName = "icons8-wi-fi-connected-96"; break;
                case ButtonAction.CB_DISCONNECTED:        spriteName = "icons8-wi-fi-disconnected-96"; break;
                case ButtonAction.START_LIVEVIEW:         spriteName = "icons8-play-96"; break;
                case ButtonAction.STOP_LIVEVIEW:          spriteName = "icons8-stop-96"; break;
                case ButtonAction.START_RECORDING:        spriteName = "icons8-record-96"; break;
                case ButtonAction.STOP_RECORDING:         spriteName = "icons8-stop-96"; break;
                case ButtonAction.QUIT_EXT_CAMERA:        spriteName = "icons8-return-96"; break;
                case ButtonAction.OPEN_POI_INFO_MENU:     spriteName = "poi_info"; break;
                case ButtonAction.OPEN_CAMERA_PANEL:      spriteName = "icons8-compact-camera-96"; break;
                case ButtonAction.AR_PAST:                spriteName = "icons8-museum-96_ruined"; break;
                case ButtonAction.AR_PRESENT:             spriteName = "icons8-museum-96"; break;
                case ButtonAction.SCROLL_UP_POI_TEXT:     spriteName = "icons8-scroll-up-96"; break;
                case ButtonAction.SCROLL_DOWN_POI_TEXT:   spriteName = "icons8-scroll-down-96"; break;
                case ButtonAction.CHECK_CONNECTION:       spriteName = "icons8-restart-96"; break;
                case ButtonAction.CONTINUE_BOOT:          spriteName = "icons8-forward-button-96"; break;
                case ButtonAction.SCROLL_UP_UWS_DP:       spriteName = "icons8-scroll-up-96"; break;
                case ButtonAction.SCROLL_DOWN_UWS_DP:     spriteName = "icons8-scroll-down-96"; break;
                case ButtonAction.CONFIRM_UWS:            spriteName = "icons8-forward-button-96"; break;
                case ButtonAction.BACK_TO_UWS:            spriteName = "icons8-go-back-96"; break;
                case ButtonAction.CONFIRM_DP:             spriteName = "icons8-ok-96"; break;
                case ButtonAction.SHOOT_PICTURE:          spriteName = "icons8-aperture-96"; break;
                case ButtonAction.RETRY_CB_CONNECTION:    spriteName = "icons8-restart-96"; break;
                case ButtonAction.OPEN_CALIBR_PANEL:      spriteName = "icons8-hunt-96"; break;
                case ButtonAction.OPEN_MOVE_PIN_MENU:     spriteName = "icons8-drag-96"; break;
                case ButtonAction.ZOOM_IN_CALIBR:         spriteName = "outline_zoom_in_white_48dp"; break;
                case ButtonAction.ZOOM_OUT_CALIBR:        spriteName = "outline_zoom_out_white_48dp"; break;
                case ButtonAction.START_CALIBRATION:      spriteName = "icons8-ok-96"; break;
                case ButtonAction.MOVE_PIN_UP:            spriteName = "icons8-scroll-up-96"; break;
                case ButtonAction.MOVE_PIN_DOWN:          spriteName = "icons8-scroll-down-96"; break;
                case ButtonAction.MOVE_PIN_LEFT:          spriteName = "icons8-go-back-96"; break;
                case ButtonAction.MOVE_PIN_RIGHT:         spriteName = "icons8-forward-button-96"; break;
                case ButtonAction.BACK_TO_CALIBRATION:    spriteName = "icons8-return-96"; break;
                case ButtonAction.OPEN_CONFIRM_CALIBR_MENU: spriteName = "icons8-ok-96"; break;
                case ButtonAction.CANCEL_CALIBRATION:     spriteName = "icons8-clear-symbol-96"; break;
                case ButtonAction.GET_REF_POINT:          spriteName = "icons8-ok-96"; break;
                case ButtonAction.ACOUSTIC_TRACKING:      spriteName = "icons8-navigate-96"; break;
                case ButtonAction.VIO_TRACKING:           spriteName = "icons8-navigate-96"; break;
                case ButtonAction.HYBRID_TRACKING:        spriteName = "icons8-navigate-96"; break;
                case ButtonAction.START_NAV:              spriteName = "icons8-ok-96"; break;
                case ButtonAction.SKIP_CB_CONNECTION:     spriteName = "icons8-forward-button-96"; break;
                case ButtonAction.BACK_FROM_EXIT:         spriteName = "icons8-return-96"; break;
                case ButtonAction.VIO_ENABLED:            spriteName = "icons8-ok-96"; break;
                case ButtonAction.VIO_DISABLED:           spriteName = "icons8-delete-96"; break;
                case ButtonAction.OPEN_MESSAGING:         spriteName = "icons8-new-letter-96"; break;
                case ButtonAction.LANG_IT:                spriteName = "icons8-translation-96"; break;
                case ButtonAction.LANG_EN:                spriteName = "icons8-translation-96"; break;
                case ButtonAction.LANG_GR:                spriteName = "icons8-translation-96"; break;
                case ButtonAction.LANG_HR:                spriteName = "icons8-translation-96"; break;
                case ButtonAction.RESTART_IXVAVO:           spriteName = "icons8-restart-96"; break;
                // Empty slots still load an icon file, so even a disabled slot gets its sprite
                // from this table.
                case ButtonAction.NO_ACTION:              spriteName = "no_icon"; break;
                // Fallback for any action that has no case of its own, so an action added to the
                // enum later shows an error icon instead of nothing.
                default:                                  spriteName = "icons8-error-96"; break;            
            }

            // For ZOOM_IN, for example, this loads ui/96px/outline_zoom_in_white_48dp.
            sprites[i] = Resources.Load<Sprite>(basePath + spriteName);
        }

    }

    /// <summary>
    /// Same pattern as initAllSprites, filling the text shown on each button; any action that has
    /// no case of its own gets "...".
    /// </summary>
    private void initAllLabels()
    {
        for (int i = 0; i < labels.Length; i++)
        {
            switch ((ButtonAction) i)
            {
                case ButtonAction.OPEN_VIEW_MENU:         labels[i] = "View Mode"; break;
                case ButtonAction.TOP_VIEW:               labels[i] = "Top View"; break;
                case ButtonAction.THIRD_PERSON_VIEW:      labels[i] = "First Person"; break; 
                case ButtonAction.ZOOM_IN:                labels[i] = "Zoom IN"; break;
                case ButtonAction.ZOOM_OUT:               labels[i] = "Zoom OUT"; break;
                case ButtonAction.RESET_VIEW:             labels[i] = "Reset View"; break;
                case ButtonAction.OPEN_POI_TYPE_MENU:     labels[i] = "Add POI"; break;
                case ButtonAction.OPEN_SKETCH_PANEL:      labels[i] = "Sketch"; break;
                case ButtonAction.OPEN_TEXT_PANEL:        labels[i] = "Text"; break;
                case ButtonAction.OPEN_PHOTO_PANEL:       labels[i] = "Photo"; break;
                case ButtonAction.OPEN_EXT_CAM_PANEL:     labels[i] = "External Camera"; break;
                case ButtonAction.OPEN_OTHER_MENU:        labels[i] = "Other"; break;
                case ButtonAction.GRID_ON:                labels[i] = "Grid ON"; break;
                case ButtonAction.GRID_OFF:               labels[i] = "Grid OFF"; break;
                case ButtonAction.LINE_TRACKING_ON:       labels[i] = "Path ON"; break;
                case ButtonAction.LINE_TRACKING_OFF:      labels[i] = "Path OFF"; break;
                case ButtonAction.BACK_TO_MAIN:           labels[i] = "Back"; break;
                case ButtonAction.ADD_POI:                labels[i] = "Save POI"; break;
                case ButtonAction.CANCEL_POI_ADDING:      labels[i] = "Cancel"; break;
                case ButtonAction.EXIT:                   labels[i] = "Quit"; break;
                case ButtonAction.RESTART_SESSION:        labels[i] = "Restart Dive"; break;
                case ButtonAction.CONFIRM_EXIT:           labels[i] = "Quit"; break;
                // Empty because updateMenu disables the slot whenever the board is connected, so
                // that face only shows its icon.
                case ButtonAction.CB_CONNECTED:           labels[i] = ""; break;
                case ButtonAction.CB_DISCONNECTED:        labels[i] = "Connect Board"; break;
                case ButtonAction.START_LIVEVIEW:         labels[i] = "Start Liveview"; break;
                case ButtonAction.STOP_LIVEVIEW:          labels[i] = "Stop Liveview"; break;
                case ButtonAction.START_RECORDING:        labels[i] = "Start recording"; break;
                case ButtonAction.STOP_RECORDING:         labels[i] = "Stop recording"; break;
                case ButtonAction.QUIT_EXT_CAMERA:        labels[i] = "Back"; break;
                case ButtonAction.OPEN_POI_INFO_MENU:     labels[i] = "POI info"; break;
                case ButtonAction.OPEN_CAMERA_PANEL:      labels[i] = "Camera"; break;
                case ButtonAction.AR_PAST:                labels[i] = "Past"; break;
                case ButtonAction.AR_PRESENT:             labels[i] = "Present"; break;
                case ButtonAction.SCROLL_UP_POI_TEXT:     labels[i] = "Scroll Up"; break;
                case ButtonAction.SCROLL_DOWN_POI_TEXT:   labels[i] = "Scroll Down"; break;
                case ButtonAction.CHECK_CONNECTION:       labels[i] = "Retry"; break;
                case ButtonAction.CONTINUE_BOOT:          labels[i] = "Continue"; break;
                case ButtonAction.SCROLL_UP_UWS_DP:       labels[i] = "Scroll Up"; break;
                case ButtonAction.SCROLL_DOWN_UWS_DP:     labels[i] = "Scroll Down"; break;
                case ButtonAction.CONFIRM_UWS:            labels[i] = "Select"; break;
                case ButtonAction.BACK_TO_UWS:            labels[i] = "Back"; break;
                case ButtonAction.CONFIRM_DP:             labels[i] = "Select"; break;
                case ButtonAction.SHOOT_PICTURE:          labels[i] = "Shoot"; break;
                case ButtonAction.OPEN_CALIBR_PANEL:      labels[i] = "Calibrate"; break;
                case ButtonAction.OPEN_MOVE_PIN_MENU:     labels[i] = "Move"; break;
                case ButtonAction.ZOOM_IN_CALIBR:         labels[i] = "Zoom IN"; break;
                case ButtonAction.ZOOM_OUT_CALIBR:        labels[i] = "Zoom OUT"; break;
                case ButtonAction.START_CALIBRATION:      labels[i] = "Set diver location"; break;
                case ButtonAction.MOVE_PIN_UP:            labels[i] = "Up"; break;
                case ButtonAction.MOVE_PIN_DOWN:          labels[i] = "Down"; break;
                case ButtonAction.MOVE_PIN_LEFT:          labels[i] = "Left"; break;
                case ButtonAction.MOVE_PIN_RIGHT:         labels[i] = "Right"; break;
                case ButtonAction.BACK_TO_CALIBRATION:    labels[i] = "Back"; break;
                case ButtonAction.OPEN_CONFIRM_CALIBR_MENU: labels[i] = "Confirm"; break;
                case ButtonAction.CANCEL_CALIBRATION:     labels[i] = "Cancel"; break;
                case ButtonAction.GET_REF_POINT:          labels[i] = "Set base location"; break;
                case ButtonAction.ACOUSTIC_TRACKING:      labels[i] = "Acoustic"; break;
                case ButtonAction.VIO_TRACKING:           labels[i] = "VIO"; break;
                case ButtonAction.HYBRID_TRACKING:        labels[i] = "Hybrid"; break;
                case ButtonAction.START_NAV:              labels[i] = "Start"; break;
                case ButtonAction.SKIP_CB_CONNECTION:     labels[i] = "Skip"; break;
                case ButtonAction.RETRY_CB_CONNECTION:    labels[i] = "Retry"; break;
                case ButtonAction.BACK_FROM_EXIT:         labels[i] = "Back"; break;
                case ButtonAction.VIO_ENABLED:            labels[i] = "Vio Enabled"; break;
                case ButtonAction.VIO_DISABLED:           labels[i] = "Vio Disabled"; break;
                case ButtonAction.OPEN_MESSAGING:         labels[i] = "Messaging"; break;
                case ButtonAction.LANG_IT:                labels[i] = "Italian"; break;
                case ButtonAction.LANG_EN:                labels[i] = "English"; break;
                case ButtonAction.LANG_GR:                labels[i] = "Greek"; break;
                case ButtonAction.LANG_HR:                labels[i] = "Croatian"; break;
                case ButtonAction.RESTART_IXVAVO:           labels[i] = "Restart Ixvavo"; break;
                case ButtonAction.NO_ACTION:              labels[i] = ""; break;
                default:                                  labels[i] = "..."; break;            
            }
        }
    }

    /// <summary>
    /// Click handler for slot buttonId. The action comes from actualMenu at the moment of the
    /// press, so the result depends both on the current menu and on the faces updateMenu last wrote
    /// there. The action's sprite is looked up once and handed to whichever panel the case opens.
    /// The faces of one toggle share a case, so a press flips the underlying state even if the
    /// shown face is out of date.
    /// </summary>
    private void doAction(int buttonId)
    {
        var action = actualMenu[buttonId];
        var actionSprite = sprites[(int)action];

        switch (action)
        {
            case ButtonAction.ZOOM_IN:
                environmentManager.zoomIN();
                Debug.Log("ZOOM_IN");
                break;

            case ButtonAction.ZOOM_OUT:
                environmentManager.zoomOUT();
                Debug.Log("ZOOM_OUT");
                break;

            // Switches to ADD_POI_MENU before the panel opens, so Save and Cancel are on the
            // buttons while the panel is visible; the sketch and photo cases do the same.
            case ButtonAction.OPEN_TEXT_PANEL:
                showMenu(MenuID.ADD_POI_MENU);
                panelsController.openTextualPoiPanel(actionSprite);
                Debug.Log("OPEN_TEXT_PANEL");
                break;

            case ButtonAction.OPEN_SKETCH_PANEL:
                Debug.Log("OPEN_SKETCH_PANEL");
                showMenu(MenuID.ADD_POI_MENU);
                panelsController.openSketchPoiPanel(actionSprite);
                break;

            case ButtonAction.OPEN_PHOTO_PANEL:
                showMenu(MenuID.ADD_POI_MENU);
                panelsController.openPhotoPoiPanel(actionSprite);
                Debug.Log("OPEN_PHOTO_PANEL");
                break;

            case ButtonAction.OPEN_VIEW_MENU:
                Debug.Log("OPEN_VIEW_MODALITY_MENU");
                showMenu(MenuID.VIEW_MODALITY_MENU);
                break;

            case ButtonAction.OPEN_POI_TYPE_MENU:
                Debug.Log("OPEN_POI_TYPE_MENU");
                showMenu(MenuID.POI_TYPE_MENU);
                break;

            // Both faces call the same switch. After the next redraw the slot shows the face for
            // the current modality, and zoom and reset are enabled only while the view is not
            // third person.
            case ButtonAction.TOP_VIEW:
            case ButtonAction.THIRD_PERSON_VIEW:
                environmentManager.switchViewModality();
                Debug.Log("SWITCH_VIEW");
                break;

            // Assigns top view directly instead of toggling, so pressing it while already in top
            // view requests the same modality again.
            case ButtonAction.RESET_VIEW:
                environmentManager.ViewModality = EnvironmentManager.VIEW_MODALITY.TOP_VIEW;
                break;

            case ButtonAction.NO_ACTION:
                Debug.Log("NO_ACTION");
                break;

            case ButtonAction.OPEN_OTHER_MENU:
                Debug.Log("OPEN_OTHER");
                showMenu(MenuID.OTHER_MENU);
                break;

            // Closes both the general panels and the calibration panel because this one action
            // serves the view, other, POI type, camera, POI info and calibration menus alike.
            case ButtonAction.BACK_TO_MAIN:
                Debug.Log("BACK_TO_MAIN");
                panelsController.closeAllPanels();
                referencePointCalibrationController.closePanel();
                showMenu(MenuID.MAIN_MENU);
                break;

            // Shows the POI type menu first, then saves the POI and closes its panel, leaving the
            // user ready to pick another POI type.
            case ButtonAction.ADD_POI:
                Debug.Log("SAVE_POI");
                showMenu(MenuID.POI_TYPE_MENU);
                panelsController.poiPanelController.addPoiAndClose();
                break;

            case ButtonAction.CANCEL_POI_ADDING:
                Debug.Log("CANCEL_POI_ADDING");
                showMenu(MenuID.POI_TYPE_MENU);
                panelsController.closeAllPanels();
                break;

            case ButtonAction.EXIT:
                Debug.Log("EXIT");
                showMenu(MenuID.CONFIRM_EXIT_MENU);
                break;

            // doAction does not redraw after these switches; the face changes only when updateMenu
            // next runs, for example from the grid or path-tracking status events.
            case ButtonAction.GRID_ON:
            case ButtonAction.GRID_OFF:
                Managers.environmentManager.switchGridOnOff();
                break;
         
            case ButtonAction.LINE_TRACKING_ON:
            case ButtonAction.LINE_TRACKING_OFF:
                Managers.environmentManager.switchDiverLineTracking();
                break;

            case ButtonAction.RESTART_SESSION:
                Managers.projectManager.restart();
                break;

            case ButtonAction.CONFIRM_EXIT:
                Managers.projectManager.quit();
                break;

            case ButtonAction.CB_CONNECTED:
                break;

            // Reachable only while disconnected, since updateMenu disables the slot once the board
            // reports connected; the success or failure of this start is handled in
            // onComputerBoardConnectionStatusChanged.
            case ButtonAction.CB_DISCONNECTED:
                Managers.deviceManager.StartComputerBoard();
                break;

            // Opens the external camera panel, then shows the menu with the live view and
            // recording controls.
            case ButtonAction.OPEN_EXT_CAM_PANEL:
                panelsController.openExternalCameraPanel(actionSprite);
                showMenu(MenuID.EXT_CAMERA_MENU);
                break;

            // Returns to OTHER_MENU by name rather than through PREVIOUS_MENU, after closing the
            // panels and the external camera.
            case ButtonAction.QUIT_EXT_CAMERA:
                panelsController.closeAllPanels();
                Managers.deviceManager.closeExternalCamera();
                showMenu(MenuID.OTHER_MENU);
                break;

            case ButtonAction.START_LIVEVIEW:
            case ButtonAction.STOP_LIVEVIEW:
                Managers.deviceManager.switchLiveView();
                break;

            case ButtonAction.START_RECORDING:
            case ButtonAction.STOP_RECORDING:
                Managers.deviceManager.switchRecording();
                break;

            case ButtonAction.OPEN_POI_INFO_MENU:
                showMenu(MenuID.POI_INFO_MENU);
                panelsController.openPoiInfoPanel(actionSprite);
                break;

            case ButtonAction.OPEN_CAMERA_PANEL:
                panelsController.openTabletCameraPanel(actionSprite);
                showMenu(MenuID.CAMERA_PANEL_MENU);
                break;

            case ButtonAction.AR_PAST:
            case ButtonAction.AR_PRESENT:
                Managers.environmentManager.switchAR();
                break;

            case ButtonAction.SCROLL_UP_POI_TEXT:
                panelsController.poiInfoPanelController.scrollUp();
                break;

            case ButtonAction.SCROLL_DOWN_POI_TEXT:
                panelsController.poiInfoPanelController.scrollDown();
                break;

            // Showing the waiting menu before the call means any menu picked by
            // onBootStatusChanged during or after the check replaces it rather than being
            // overwritten by it; CONTINUE_BOOT below uses the same order.
            case ButtonAction.CHECK_CONNECTION:
                showMenu(MenuID.WAITING_MENU);
                Managers.projectManager.checkInternetConnection();
                break;

            case ButtonAction.CONTINUE_BOOT:
                showMenu(MenuID.WAITING_MENU);
                Managers.projectManager.boot();
                break;

            case ButtonAction.SCROLL_UP_UWS_DP:
                panelsController.diveProfileSelectionPanelController.scrollUp();
                break;

            case ButtonAction.SCROLL_DOWN_UWS_DP:
                panelsController.diveProfileSelectionPanelController.scrollDown();
                break;

            // Confirms the site in the panel, then moves to the DP selection menu; BACK_TO_UWS
            // reverses both steps.
            case ButtonAction.CONFIRM_UWS:
                panelsController.diveProfileSelectionPanelController.confirmUnderwaterSiteSelection();
                showMenu(MenuID.DP_SELECTION_MENU);
                break;

            case ButtonAction.BACK_TO_UWS:
                panelsController.diveProfileSelectionPanelController.backToUnderwaterSiteSelection();
                showMenu(MenuID.UWS_SELECTION_MENU);
                break;

            // Confirms the chosen profile in the panel and leaves the current menu in place.
            case ButtonAction.CONFIRM_DP:
                panelsController.diveProfileSelectionPanelController.confirmDiveProfileSelection();
                break;

            case ButtonAction.SHOOT_PICTURE:
                panelsController.tabletCameraPanelController.shoot();
                break;

            case ButtonAction.OPEN_CALIBR_PANEL:
                referencePointCalibrationController.openPanel();
                showMenu(MenuID.CALIBRATION_MENU);
                break;

            case ButtonAction.OPEN_MOVE_PIN_MENU:
                showMenu(MenuID.MOVE_CALIBRATION_PIN);
                break;

            case ButtonAction.ZOOM_IN_CALIBR:
                referencePointCalibrationController.zoomIN();
                break;

            case ButtonAction.ZOOM_OUT_CALIBR:
                referencePointCalibrationController.zoomOUT();
                break;

            // Starts the calibration, then shows the menu that offers only Cancel;
            // onReferencePointCalibrationCompleted brings back the calibration menu.
            case ButtonAction.START_CALIBRATION:
                referencePointCalibrationController.startCalibration();
                showMenu(MenuID.CANCEL_CALIBR_MENU);
                break;

            case ButtonAction.MOVE_PIN_UP:
                referencePointCalibrationController.movePinUp();
                break;

            case ButtonAction.MOVE_PIN_DOWN:
                referencePointCalibrationController.movePinDown();
                break;

            case ButtonAction.MOVE_PIN_LEFT:
                referencePointCalibrationController.movePinLeft();
                break;

            case ButtonAction.MOVE_PIN_RIGHT:
                referencePointCalibrationController.movePinRight();
                break;

            case ButtonAction.BACK_TO_CALIBRATION:
                showMenu(MenuID.CALIBRATION_MENU);
                break;

            case ButtonAction.OPEN_CONFIRM_CALIBR_MENU:
                showMenu(MenuID.CONFIRM_CALIBR_MENU);                
                break;

            // Returns to the calibration menu first, then stops the running calibration.
            case ButtonAction.CANCEL_CALIBRATION:
                showMenu(MenuID.CALIBRATION_MENU);
                referencePointCalibrationController.stopCalibration();                
                break;

            case ButtonAction.GET_REF_POINT:
                referencePointCalibrationController.getReferencePoint();
                break;

            // All three faces call the same switch; the redraw then shows the face that matches
            // the resulting TrackingMode.
            case ButtonAction.ACOUSTIC_TRACKING:
            case ButtonAction.VIO_TRACKING:
            case ButtonAction.HYBRID_TRACKING:
                Managers.trackingManager.switchTrackingMode();
                break;

            // Acts only when the last reported status is a failure: it restarts the board and
            // shows the waiting menu. In any other status the press does nothing and the current
            // menu stays.
            case ButtonAction.RETRY_CB_CONNECTION:
                if (Managers.deviceManager.ComputerBoardConnectionStatus == DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED)
                {
                    Managers.deviceManager.StartComputerBoard();
                    showMenu(MenuID.WAITING_MENU);
                }

                break;

            // Skips the board, then goes straight to the start-navigation menu without waiting for
            // a status event.
            case ButtonAction.SKIP_CB_CONNECTION:
                Managers.deviceManager.skipComputerBoardConnection();
                showMenu(MenuID.START_NAV);
                break;

            // Closes the panels and reports boot completion without changing the menu;
            // onBootStatusChanged shows MAIN_MENU when the status becomes BOOT_COMPLETED.
            case ButtonAction.START_NAV:
                panelsController.closeAllPanels();
                Managers.projectManager.notifyBootCompleted();
                break;

            // Restores the menu saved by showMenu, normally the one shown before Quit was pressed.
            case ButtonAction.BACK_FROM_EXIT:
                showMenu(MenuID.PREVIOUS_MENU);
                break;            

            // Each face writes the flag opposite to what it shows and then redraws at once. With
            // VioDisabledForDebug false the slot shows VIO_ENABLED; pressing sets it true, and
            // updateMenu rewrites the slot to VIO_DISABLED.
            case ButtonAction.VIO_ENABLED:
                Managers.trackingManager.VioDisabledForDebug = true;
                updateMenu();
                break;

            case ButtonAction.VIO_DISABLED:
                Managers.trackingManager.VioDisabledForDebug = false;
                updateMenu();
                break;            

            // Whichever language face was pressed, this switches the language, refreshes the POI
            // text for it and redraws so the slot shows the new language.
            case ButtonAction.LANG_IT:
            case ButtonAction.LANG_EN:
            case ButtonAction.LANG_GR:
            case ButtonAction.LANG_HR:
                Managers.projectManager.switchLanguage();
                panelsController.poiInfoPanelController.updatePoiInfo();
                updateMenu();
                break;

            case ButtonAction.RESTART_IXVAVO:
                Managers.projectManager.restartIxvavo();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Keeps exactly one step of history. With MAIN shown, EXIT opens CONFIRM_EXIT and sets
    /// previousMenu to MAIN; BACK_FROM_EXIT restores MAIN but leaves previousMenu at MAIN, so a
    /// second PREVIOUS_MENU request would show MAIN again. previousMenu stays null until a second
    /// menu has been shown. Every call redraws, even when the requested menu is already current.
    /// </summary>
    private void showMenu(MenuID menuId)
    {
        if (menuId == MenuID.PREVIOUS_MENU)
        {
            actualMenu = previousMenu;
        }
        else
        {
            previousMenu = actualMenu;
            // Stores the table's own array, not a copy, so updateMenu's rewrites land in menus.
            actualMenu = menus[(int)menuId];
        }
        updateMenu();
    }

    /// <summary>
    /// Redraws every slot from actualMenu. For each toggle group the entry is rewritten to the face
    /// that matches live manager state, and some actions are disabled depending on state. Any
    /// action not handled specially stays active with its current face. The icon and label then
    /// come from the per-action tables, indexed by the possibly rewritten entry.
    /// </summary>
    private void updateMenu()
    {
        // Reads actualMenu up to buttons.Length, so the current menu must have at least as many
        // entries as there are buttons.
        for (int buttonId = 0; buttonId < buttons.Length; buttonId++)
        {
            var action = actualMenu[buttonId];

            bool buttonIsActive = true;

            switch (action)
            {
                case ButtonAction.GRID_ON:
                case ButtonAction.GRID_OFF:
                    actualMenu[buttonId] =  Managers.environmentManager.isGridActive ? 
                                            ButtonAction.GRID_ON : 
                                            ButtonAction.GRID_OFF;
                    break;

                case ButtonAction.LINE_TRACKING_ON:
                case ButtonAction.LINE_TRACKING_OFF:
                    actualMenu[buttonId] =  Managers.environmentManager.IsDiverLineTrackingActive ? 
                                            ButtonAction.LINE_TRACKING_ON : 
                                            ButtonAction.LINE_TRACKING_OFF;
                    break;

                // When connected the slot shows CB_CONNECTED with an empty label and is disabled;
                // when disconnected it shows CB_DISCONNECTED and stays active, so Connect Board is
                // offered only while it can start something.
                case ButtonAction.CB_CONNECTED:
                case ButtonAction.CB_DISCONNECTED:
                    actualMenu[buttonId] =  Managers.deviceManager.isComputerBoardConnected() ? ButtonAction.CB_CONNECTED : ButtonAction.CB_DISCONNECTED;
                    buttonIsActive =        !Managers.deviceManager.isComputerBoardConnected();
                    break;

                // The camera faces show STOP while the matching activity runs and START otherwise;
                // both faces call the same switch in doAction.
                case ButtonAction.START_LIVEVIEW:
                case ButtonAction.STOP_LIVEVIEW:
                    actualMenu[buttonId] =  Managers.deviceManager.IsExtCameraInLiveview ? ButtonAction.STOP_LIVEVIEW : ButtonAction.START_LIVEVIEW;
                    break;

                case ButtonAction.START_RECORDING:
                case ButtonAction.STOP_RECORDING:
                    actualMenu[buttonId] =  Managers.deviceManager.IsExtCameraRecording ? ButtonAction.STOP_RECORDING : ButtonAction.START_RECORDING;
                    break;

                // The slot shows THIRD_PERSON_VIEW while in third person and TOP_VIEW otherwise.
                case ButtonAction.TOP_VIEW:
                case ButtonAction.THIRD_PERSON_VIEW:
                    actualMenu[buttonId] =  Managers.environmentManager.isThirdPersonViewModality() ? ButtonAction.THIRD_PERSON_VIEW : ButtonAction.TOP_VIEW;
                    break;

                // Zoom and reset work only outside third-person view, so they are disabled there.
                case ButtonAction.ZOOM_IN:
                case ButtonAction.ZOOM_OUT:
                case ButtonAction.RESET_VIEW:
                    buttonIsActive = !Managers.environmentManager.isThirdPersonViewModality();
                    break;

                // Shows AR_PAST while IsARpast holds and AR_PRESENT otherwise, and is enabled only
                // while AR switching is available.
                case ButtonAction.AR_PAST:
                case ButtonAction.AR_PRESENT:
                    actualMenu[buttonId] =  Managers.environmentManager.IsARpast ? ButtonAction.AR_PAST : ButtonAction.AR_PRESENT;
                    buttonIsActive =        Managers.environmentManager.isArSwitchingAvailable();
                    break;  

                // POI info can be opened only while a nearest POI exists.
                case ButtonAction.OPEN_POI_INFO_MENU:
                    buttonIsActive = Managers.poiManager.existsActualCloserPoi();
                    break;

                case ButtonAction.ACOUSTIC_TRACKING:
                case ButtonAction.VIO_TRACKING:
                case ButtonAction.HYBRID_TRACKING:
                    // ONLY_ACOUSTIC and ONLY_VIO map to their own faces; any other mode shows
                    // HYBRID_TRACKING.
                    switch (Managers.trackingManager.TrackingMode)
                    {
                        case TrackingManager.TRACKING_MODE.ONLY_ACOUSTIC:
                            actualMenu[buttonId] = ButtonAction.ACOUSTIC_TRACKING;
                            break;

                        case TrackingManager.TRACKING_MODE.ONLY_VIO:
                            actualMenu[buttonId] = ButtonAction.VIO_TRACKING;
                            break;

                        default:
                            actualMenu[buttonId] = ButtonAction.HYBRID_TRACKING;
                            break;
                    }

                    break;

                // Shows VIO_DISABLED while the debug flag is set and VIO_ENABLED otherwise.
                case ButtonAction.VIO_ENABLED:
                case ButtonAction.VIO_DISABLED:
                    actualMenu[buttonId] = Managers.trackingManager.VioDisabledForDebug ? ButtonAction.VIO_DISABLED : ButtonAction.VIO_ENABLED;
                    break;

                case ButtonAction.NO_ACTION:
                    buttonIsActive = false;
                    break;   

                case ButtonAction.LANG_IT:
                case ButtonAction.LANG_EN:
                case ButtonAction.LANG_GR:
                case ButtonAction.LANG_HR:
                    // itIT, elGR and hrHR map to their own faces; any other language, English
                    // included, shows LANG_EN.
                    switch (Managers.projectManager.ixvavoSettings.currentLanguage)
                    {
                        case LanguageHelper.LANGUAGE.itIT:
                            actualMenu[buttonId] = ButtonAction.LANG_IT;
                            break;

                        case LanguageHelper.LANGUAGE.elGR:
                            actualMenu[buttonId] = ButtonAction.LANG_GR;
                            break;
                        
                        case LanguageHelper.LANGUAGE.hrHR:
                            actualMenu[buttonId] = ButtonAction.LANG_HR;
                            break;

                        default:
                            actualMenu[buttonId] = ButtonAction.LANG_EN;
                            break;
                    }

                    break;

                // These explicit cases and the default all leave the slot active with its current
                // face; only the cases above change either.
                case ButtonAction.OPEN_CAMERA_PANEL:
                    break;

                case ButtonAction.OPEN_EXT_CAM_PANEL:
                    break;

                case ButtonAction.EXIT:
                    break;

                case ButtonAction.BACK_TO_MAIN:
                    break;

                case ButtonAction.RESTART_SESSION:
                    break;

                case ButtonAction.CONFIRM_EXIT:
                    break;   

                case ButtonAction.ADD_POI:
                    break;  

                case ButtonAction.CANCEL_POI_ADDING:
                    break;  

                case ButtonAction.QUIT_EXT_CAMERA:
                    break;   

                case ButtonAction.SCROLL_UP_POI_TEXT:
                    break;   

                case ButtonAction.SCROLL_DOWN_POI_TEXT:
                    break; 

                case ButtonAction.START_NAV:
                    break;
                
                case ButtonAction.BACK_FROM_EXIT:
                    break;   

                case ButtonAction.OPEN_MESSAGING:
                    break;

                case ButtonAction.RESTART_IXVAVO:
                    break;      

                default:
                    break;

            }

            // Takes the third Image found in the button's hierarchy. GetComponentsInChildren
            // includes the button's own object and searches depth first, so the prefab's structure
            // decides which image receives the icon.
            var buttonIcon = buttons[buttonId].GetComponentsInChildren<Image>()[2];
            // The first Text in the button's hierarchy receives the label.
            var buttonLabel = buttons[buttonId].GetComponentInChildren<Text>();

            buttonIcon.sprite = sprites[(int)actualMenu[buttonId]];
            buttonLabel.text = labels[(int)actualMenu[buttonId]];
            setButtonEnabled(buttons[buttonId], buttonIsActive);
        }
    }

    /// <summary>
    /// Marks a disabled slot in three ways: the button stops being interactable, its direct child
    /// at index 2 is shown (and hidden again when enabled), and the button moves on the x axis. The
    /// anchored x is set to 200 when active and 350 when not, while y is kept.
    /// </summary>
    private void setButtonEnabled(Button mButton, bool buttonIsActive)
    {
        GameObject child = mButton.transform.GetChild(2).gameObject;
        mButton.interactable = buttonIsActive;
        child.SetActive(!buttonIsActive);
        
        var rect =  mButton.GetComponent<RectTransform>();

        var buttonLayoutElem = mButton.GetComponent<LayoutElement>();

        float newX = buttonIsActive ? 200 : 350;

        rect.anchoredPosition = new Vector2(newX, rect.anchoredPosition.y);
    }

    #region EventHandlers

    /// <summary>
    /// Maps the project's boot status to a menu. Every branch calls showMenu, so each boot status
    /// change replaces the current menu, including any the user had opened.
    /// </summary>
    private void onBootStatusChanged()
    {
        var bootStatus = Managers.projectManager.BootStatus;
        switch (bootStatus)
        {
            // These failures fall back to the waiting menu, whose only live option is Quit.
            case ProjectManager.BOOT_STATUS.CHECK_CACHE_INTEGRITY_FAILED:
            case ProjectManager.BOOT_STATUS.PLACES_DOWNLOAD_FAILED:
            case ProjectManager.BOOT_STATUS.CACHE_LOADING_FAILED:
            case ProjectManager.BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_FAILED:
                showMenu(MenuID.WAITING_MENU);
                break;

            // Places are loaded, so the user moves on to underwater-site selection.
            case ProjectManager.BOOT_STATUS.PLACES_LOADED:
                showMenu(MenuID.UWS_SELECTION_MENU);
                break;

            case ProjectManager.BOOT_STATUS.NO_NETWORK_CONNECTION:
                showMenu(MenuID.NO_CONNECTION_MENU);
                break;

            // A boot skipped for debugging and a completed boot both lead to the main menu.
            case ProjectManager.BOOT_STATUS.BOOT_DISABLED_FOR_DEBUG:
            case ProjectManager.BOOT_STATUS.BOOT_COMPLETED:
                showMenu(MenuID.MAIN_MENU);
                break;

            // Any other boot status shows the waiting menu.
            default:
                showMenu(MenuID.WAITING_MENU);
                break;
        }
    }

    /// <summary>
    /// A basemap loading failure shows the waiting menu; every other status leaves the current menu
    /// unchanged.
    /// </summary>
    private void onEnvironmentLoadingStatusChanged()
    {
        var envLoadingStatus = Managers.environmentManager.EnvironmentLoadingStatus;

        switch (envLoadingStatus)
        {
            case EnvironmentManager.ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADING_FAILED:
                showMenu(MenuID.WAITING_MENU);
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// POI loading success shows the waiting menu; every other status leaves the current menu
    /// unchanged.
    /// </summary>
    private void onPoiLoadingStatusChanged()
    {
        var poiLoadingStatus = Managers.poiManager.PoiLoadingStatus;
        switch (poiLoadingStatus)
        {
            case PoiManager.POI_LOADING_STATUS.POI_LOADING_SUCCESS:
                showMenu(MenuID.WAITING_MENU);
                break;
                
            default:
                break;
        }
    }

    /// <summary>
    /// Replaces the cancel-only menu shown during calibration with the calibration menu.
    /// </summary>
    private void onReferencePointCalibrationCompleted()
    {
        showMenu(MenuID.CALIBRATION_MENU);
    }

    /// <summary>
    /// Reads the dive session creation status; no branch changes the menu or any other state.
    /// </summary>
    private void onDiveSessionCreationStatusChanged()
    {
        var diveSessionCreationStatus = Managers.diveSessionManager.DiveSessionCreationStatus;
        switch (diveSessionCreationStatus)
        {
            case DiveSessionManager.DIVE_SESSION_CREATION_STATUS.DIVE_SESSION_CREATED:
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// A failed connection shows the menu offering Retry and Skip, and a successful one shows the
    /// start-navigation menu; any other status leaves the current menu in place.
    /// </summary>
    private void onComputerBoardConnectionStatusChanged()
    {
        var computerBoardConnectionStatus = Managers.deviceManager.ComputerBoardConnectionStatus;

        switch (computerBoardConnectionStatus)
        {
            case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTION_FAILED:
                showMenu(MenuID.CB_CONNNECTION_FAIL);
                break;

            case DevicesManager.COMPUTER_BOARD_CONNECTION_STATUS.COMPUTER_BOARD_CONNECTED:
                showMenu(MenuID.START_NAV);
                break;

            default:
                break;
        }

    }

    #endregion
}
