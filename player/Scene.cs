// The main scene, built in code as the engine would load it: objects, components, the public fields
// the scene sets, and the prefabs that Resources.Load and the prefab fields hand out. No game logic.
using System;
using System.Linq;
using System.Reflection;
using GoogleARCore;
using Ixvavo.Core.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Build wires everything in one pass, so order matters: a field can only point at an object made
/// earlier. That is why the panels controller's fields are filled only after every panel exists,
/// and why the boot object comes last.
/// </summary>
public static class Scene
{
    /// <summary>The edition the build is made for (ProjectManager.projectType).</summary>
    public static ProjectManager.PROJECT_TYPES Project = ProjectManager.PROJECT_TYPES.GARBERO;

    /// <summary>
    /// The one tag string given to both the diver arrow's top-view part and each POI pin's top-view
    /// part.
    /// </summary>
    const string ZoomInsensitive = "ZoomInsensitive";

    /// <summary>The edition names, as ProjectManager.getProjectTypeString gives them.</summary>
    public static string[] ProjectNames() => Enum.GetNames(typeof(ProjectManager.PROJECT_TYPES)).Select(n => n.ToLowerInvariant()).ToArray();

    /// <summary>
    /// Returns true only when name exactly matches one of the lowercased edition names. The
    /// case-sensitive Contains check rejects, for example, an upper-case spelling that
    /// Enum.TryParse alone would accept, so only the spellings the usage message lists get through.
    /// </summary>
    public static bool TryParseProject(string name, out ProjectManager.PROJECT_TYPES type)
    {
        // The out parameter must be assigned on every path. When Contains fails, the short-circuit
        // leaves this preset value; when it passes, TryParse overwrites it with the parsed
        // edition.
        type = ProjectManager.PROJECT_TYPES.GARBERO;
        return ProjectNames().Contains(name) && Enum.TryParse(name, true, out type);
    }

    /// <summary>
    /// The Project field must be set before this call, since it is copied into
    /// ProjectManager.projectType here and read nowhere else in the build.
    /// </summary>
    public static void Build()
    {
        // The event broadcaster and the managers come first: the managers start in Managers.Awake,
        // before any other component's Awake reads them.
        Go("EventManager").AddComponent<EventManager>();
        var managersGo = Go("Managers");
        managersGo.AddComponent<Managers>();            // RequireComponent adds the seven managers
        // Dependencies is a child of Managers, so it lives under the same root as the managers.
        var dependencies = Go("Dependencies", managersGo.transform);
        // Reads back a WebStream from the same object right after adding the camera API component.
        // This stream's frameVideo is set only later, once the external panel's LiveView image
        // exists.
        var liveViewStream = dependencies.AddComponent<SonyCameraAPICall>().GetComponent<WebStream>();
        // ARCoreController keeps its session prefab in a non-public field, so the prefab is set by
        // reflection.
        SetPrivate(dependencies.AddComponent<ARCoreController>(), "ARCoreSessionPrefab", ARCoreSessionPrefab());

        var pm = managersGo.GetComponent<ProjectManager>();
        // The edition chosen on the command line, or the default one; both languages are then
        // switched on.
        pm.projectType = Project;
        pm.activeLanguages.english = true;
        pm.activeLanguages.italian = true;

        // ---- 3D side
        var topCamera = CameraGo("TopCamera", null, new Vector3(0, 100, 0), 20, 2);
        // The top camera, made with depth 2, gets the touch controller. It sits 100 units up
        // looking straight down, because CameraGo turns only unparented cameras.
        topCamera.gameObject.AddComponent<TouchCameraController>();
        var diver = Go("Diver");
        // Index 0 is the background material, shared by the top-view background and the third-view
        // arrow; index 1 is the icon. The same two instances go to DiverArrowController below, so
        // the controller holds the very materials the parts render with.
        var arrowMaterials = new[] { NewMaterial(), NewMaterial() };
        var arrow = Go("DiverArrow", diver.transform);
        var arrowTop = Go("OnlyTopView", arrow.transform);
        arrowTop.tag = ZoomInsensitive;
        Part(arrowTop.transform, "Background", arrowMaterials[0]);
        Part(arrowTop.transform, "Icon", arrowMaterials[1]);
        Part(Go("OnlyThirdView", arrow.transform).transform, "Arrow", arrowMaterials[0]);
        var arrowController = arrow.AddComponent<DiverArrowController>();
        arrowController.diverArrowBackgroundMaterial = arrowMaterials[0];
        arrowController.diverArrowIconMaterial = arrowMaterials[1];
        // Parented to the diver, 2 units up and 4 behind. Being parented, it keeps its local
        // rotation instead of the downward turn, and the next line switches it from orthographic
        // to perspective.
        var thirdCamera = CameraGo("ThirdPersonCamera", diver.transform, new Vector3(0, 2, -4), 5, 1);
        thirdCamera.orthographic = false;
        thirdCamera.gameObject.AddComponent<ThirdPersonCameraController>();
        var route = Go("RouteLine");
        // The route gets its own material. The tracking controller receives the route GameObject,
        // not the LineRenderer.
        route.AddComponent<LineRenderer>().sharedMaterial = NewMaterial();
        var lineTracking = diver.AddComponent<DiverLineTrackingController>();
        // The tracker follows the very object it sits on.
        lineTracking.toTrack = diver;
        lineTracking.lineRender = route;
        var pose = diver.AddComponent<DiverPoseController>();
        // The pose controller's alert panel is linked further down, once the alert panel exists.
        pose.diver = diver;

        var grid = Go("Grid");
        grid.AddComponent<GridController>();
        var basemaps = Go("Basemaps");
        var pois = Go("POIs");
        var poiManager = managersGo.GetComponent<PoiManager>();
        // The five POI parents are grouped under one POIs object and handed to the PoiManager that
        // Managers brought in.
        poiManager.targetsPhotoParent = Go("Photos", pois.transform);
        poiManager.targetsSketchNoteParent = Go("SketchNotes", pois.transform);
        poiManager.targetsTextualNoteParent = Go("TextualNotes", pois.transform);
        poiManager.targetsGenericParent = Go("Generics", pois.transform);
        poiManager.targetsArtefactParent = Go("Artefacts", pois.transform);

        var itinerary = Go("ItineraryLine");
        var itineraryLines = itinerary.AddComponent<ItineraryPoiLineController>();
        // Three separate LineRenderers, each on its own child with its own material: top view,
        // top-view background and third view.
        itineraryLines.lineRendererTopView = Line(itinerary.transform, "TopView");
        itineraryLines.lineRendererTopViewBackground = Line(itinerary.transform, "TopViewBackground");
        itineraryLines.lineRendererThirdView = Line(itinerary.transform, "ThirdView");
        // Same pose and size as the top camera but depth 0. A higher Unity camera depth renders
        // later, so the order is top camera 2, third-person 1, calibration 0. The calibration
        // controller receives this camera further down.
        var calibrationCamera = CameraGo("CalibrationCamera", null, new Vector3(0, 100, 0), 20, 0);

        // The environment manager takes objects built above, so this block must stay after the 3D
        // objects.
        var env = managersGo.GetComponent<EnvironmentManager>();
        env.baseMapsParent = basemaps;
        env.diver = diver;
        env.grid = grid;
        env.topCamera = topCamera;
        env.thirdPersonCamera = thirdCamera;

        var controllers = Go("Controllers");
        // The controllers share one object. The zoom-insensitive controller is given the whole
        // arrow, not only its tagged top view.
        controllers.AddComponent<ZoomInsensitiveObjectsController>().diverArrow = arrow;
        controllers.AddComponent<DeviceOrientationController>();
        controllers.AddComponent<LogController>();

        // EventSystem.current is set when its object is enabled, before the settings panel's Start.
        var eventSystem = Go("EventSystem").AddComponent<EventSystem>();

        // ---- UI
        var canvas = Go("Canvas").transform;
        // PanelsController sits on the Canvas itself.
        var panelsController = canvas.gameObject.AddComponent<PanelsController>();
        var background = Img(canvas, "Background").gameObject;
        Theme(background, ColorThemeController.ColorTheme.DARKER);
        // Each panel below is created inactive as a child of Panels.
        var panels = Go("Panels", canvas).transform;
        // The panel icon is an Image with a child Image named Icon.
        var panelIcon = Img(canvas, "PanelIcon").gameObject;
        Img(panelIcon.transform, "Icon");

        // Boot panel, with the dive plan selection inside it.
        var bootPanel = Go("BootPanel", panels, false);
        // All of the boot panel's parts are children of the inactive boot panel.
        var boot = bootPanel.AddComponent<BootPanelController>();
        boot.splashImage = Img(bootPanel.transform, "SplashImage");
        Theme(boot.splashImage.gameObject, ColorThemeController.ColorTheme.LIGHTER);
        boot.statusText = Txt(bootPanel.transform, "StatusText");
        boot.versionText = Txt(bootPanel.transform, "VersionText");
        boot.loadingBubble = Img(bootPanel.transform, "LoadingBubble").gameObject;
        boot.panelsController = panelsController;
        // The selection panel is inactive and nested in the boot panel, so it can be visible only
        // while the boot panel is active too.
        var selection = Go("DiveProfileSelectionPanel", bootPanel.transform, false);
        boot.diveProfileSelectionPanel = selection;
        var selector = selection.AddComponent<DiveProfileSelectionPanelController>();
        // Both lists share one layout: a Title text, a List object that holds the rows, and a
        // Disabled image.
        var sites = Go("UnderwaterSites", selection.transform).transform;
        Txt(sites, "Title", "Underwater Sites");
        selector.underwaterSiteListContent = Go("List", sites);
        selector.uwsListDisabledImage = Img(sites, "Disabled");
        var plans = Go("DivePlans", selection.transform).transform;
        Txt(plans, "Title", "Dive Plans");
        selector.diveProfileListContent = Go("List", plans);
        selector.dpListDisabledImage = Img(plans, "Disabled");
        // A row prefab is an Image with one child Text named Text.
        selector.listRowPrefab = Prefab("Row", r => { r.AddComponent<Image>(); Txt(r.transform, "Text"); });

        // POI info panel: the content's first Image, then its Texts title and description.
        var poiInfo = Go("PoiInfoPanel", panels, false);
        var poiInfoController = poiInfo.AddComponent<PoiInfoPanelController>();
        var scroll = Go("ScrollView", poiInfo.transform);
        // The ScrollRect sits on ScrollView and scrolls Content, which is 0 wide and 1000 tall.
        poiInfoController.mScrollRect = scroll.AddComponent<ScrollRect>();
        var content = Ui("Content", scroll.transform, 0, 1000);
        poiInfoController.mScrollRect.content = content.GetComponent<RectTransform>();
        poiInfoController.content = content;
        Img(content.transform, "Image");
        Txt(content.transform, "Title");
        Txt(content.transform, "Description");

        // Note panels: the textual one is itself the InputField.
        var textual = Go("TextualPoiPanel", panels, false);
        // The InputField goes on the panel object itself, with children Placeholder and Text. The
        // controller is added after the field exists.
        Field(textual, "Write the note here...");
        textual.AddComponent<TextualPoiPanelController>();
        var sketch = Go("SketchPoiPanel", panels, false);
        // The panel is inactive, so DrawingCanvas.Awake waits until the panel is shown, after
        // imageCanvas is set on the next line. Awake then builds its sprite on the Drawing image
        // instead of falling back to an Image on the panel, which has none.
        var drawing = sketch.AddComponent<DrawingCanvas>();
        drawing.imageCanvas = Img(sketch.transform, "Drawing");
        sketch.AddComponent<SketchPoiPanelController>();
        // Three buttons, Sticker1 to Sticker3. Index i picks colour i in StickerTexture, which has
        // exactly three colours, so the bound must not exceed 3.
        for (int i = 0; i < 3; i++)
        {
            var sticker = Btn(sketch.transform, "Sticker" + (i + 1), "Sticker " + (i + 1)).gameObject.AddComponent<SetSticker>();
            sticker.drawingCanvas = drawing;
            sticker.texture = StickerTexture(i);
            // The click listener is attached here in code, calling the SetSticker on the same
            // button.
            sticker.GetComponent<Button>().onClick.AddListener(sticker.OnClick);
        }
        var photo = Go("PhotoPoiPanel", panels, false);
        // The photo panel is itself a RawImage, with its controller beside it.
        photo.AddComponent<RawImage>();
        photo.AddComponent<PhotoPoiPanelController>();

        // Tablet camera: the feed RawImage on the panel, the last shot preview below it.
        var tablet = Go("TabletCameraPanel", panels, false);
        // The tablet panel is itself the feed RawImage.
        tablet.AddComponent<RawImage>();
        var tabletController = tablet.AddComponent<TabletCameraPanelController>();
        tabletController.lastShootPreview = Img(tablet.transform, "LastShootPreview").gameObject;
        // The preview is an Image object holding a RawImage child named Image, which the
        // controller receives separately.
        tabletController.lastShootPreviewImage = Go("Image", tabletController.lastShootPreview.transform).AddComponent<RawImage>();

        // External camera: the live view, and the gallery under its own camera API, which
        // ItemDateList and ContentView reach with GetComponentInParent.
        var external = Go("ExternalCameraPanel", panels, false);
        // A second camera API component on the panel, separate from the one under Dependencies.
        // The next lines read its WebStream from this object.
        external.AddComponent<SonyCameraAPICall>();
        var liveView = Img(external.transform, "LiveView");
        liveViewStream.frameVideo = liveView;
        // Both streams, the one under Dependencies and this one, draw into the same LiveView
        // image.
        external.GetComponent<WebStream>().frameVideo = liveView;
        var gallery = Go("Gallery", external.transform).transform;
        var contentView = Go("ContentView", gallery).AddComponent<ContentView>();
        // The view panel is inactive. Its Image is both the content view's surface and the frame
        // target of a third WebStream.
        var viewPanel = Go("ViewPanel", contentView.transform, false);
        contentView.viewPanel = viewPanel;
        contentView.surfaceView = viewPanel.AddComponent<Image>();
        viewPanel.AddComponent<WebStream>().frameVideo = contentView.surfaceView;
        contentView.btnClose = Btn(viewPanel.transform, "Close", "Close");
        // The date prefab holds a Text and a Button on one object.
        Go("Dates", gallery).AddComponent<ItemDateList>().prefabDate =
            Prefab("Date", d => { d.AddComponent<Text>(); d.AddComponent<Button>(); });
        var thumbnails = Go("Thumbnails", gallery).AddComponent<ItemGrid>();
        thumbnails.contentView = contentView;
        // The thumbnail prefab holds an Image and a Button, with a child Text named Type.
        thumbnails.prefabThumbnail = Prefab("Thumbnail", t => { t.AddComponent<Image>(); t.AddComponent<Button>(); Txt(t.transform, "Type"); });

        // The panels wiring happens only here, after every panel object exists.
        panelsController.panels = panels.gameObject;
        panelsController.background = background;
        panelsController.panelIcon = panelIcon;
        panelsController.bootPanel = bootPanel;
        panelsController.poiInfoPanel = poiInfo;
        panelsController.textualPoiPanel = textual;
        panelsController.sketchPoiPanel = sketch;
        panelsController.photoPoiPanel = photo;
        panelsController.tabletCameraPanel = tablet;
        panelsController.externalCameraPanel = external;
        panelsController.diveProfileSelectionPanelController = selector;

        // Status bar: its Text in a child, the bar slides by its RectTransform.
        var statusBarGo = Ui("StatusBar", canvas, 1536, 60);
        // The controller sits on the 1536 by 60 bar. The themed background is child 0 and the text
        // child 1.
        var statusBar = statusBarGo.AddComponent<StatusBarUIController>();
        Theme(Img(statusBarGo.transform, "Background").gameObject, ColorThemeController.ColorTheme.LIGHTER);
        Txt(statusBarGo.transform, "StatusText");

        var alert = Go("AlertPanel", canvas).AddComponent<AlertPanelController>();
        alert.backgroundImage = Img(alert.transform, "Background");
        alert.statusText = Txt(alert.transform, "AlertText");
        // The same alert controller is shared with the diver pose controller built earlier.
        pose.alertPanelController = alert;

        // Compass: base, needle and heading text at children 0, 1, 2.
        var compass = Go("Compass", canvas);
        Img(compass.transform, "Base");
        Img(compass.transform, "Needle");
        Txt(compass.transform, "Heading");
        // The compass controller is added only after its three children exist.
        compass.AddComponent<CompassUIController>();

        var position = Go("PositionPanel", canvas);
        Img(position.transform, "Background");
        Txt(position.transform, "PositionText");
        // The position panel has a background Image at child 0 and its text at child 1.
        position.AddComponent<PositionPanelController>();

        // Ranges rows: exactly three Texts (beacon id, distance, time).
        var ranges = Go("RangesPanel", canvas);
        Txt(ranges.transform, "Title", "Ranges");
        var rangesController = ranges.AddComponent<RangesPanelController>();
        // Rows are created under Rows, apart from the panel's Title.
        rangesController.rangesFather = Go("Rows", ranges.transform).transform;
        rangesController.rangeRowPrefab = Prefab("RangeRow", r => { Txt(r.transform, "BeaconId"); Txt(r.transform, "Distance"); Txt(r.transform, "Time"); });

        // Board widgets: Images [0] frame, [1] icon; Texts [0] title, [1] value.
        var board = Go("BoardPanel", canvas).AddComponent<ComputerBoardMinimalUIController>();
        // Widgets are generated under Widgets. The board also gets the status bar controller made
        // above.
        board.widgets = Go("Widgets", board.transform);
        board.statusBarUIController = statusBar;
        board.widgetPrefab = Prefab("Widget", w => { w.AddComponent<Image>(); Img(w.transform, "Icon"); Txt(w.transform, "Title"); Txt(w.transform, "Value"); });

        var vio = Go("VioStatusPanel", canvas).AddComponent<VioStatusPanelController>();
        vio.backgroundImage = Img(vio.transform, "Background");
        // The field name statustext is spelled as the controller declares it.
        vio.statustext = Txt(vio.transform, "VioStatusText");

        // iOS tracking beside the rest (nothing else reads it): the ARKit rig, saved hidden until
        // ARKitController shows it, with the session runner and the camera that follows the device
        // pose; the ARKit status panel; the blend of the SEATRAC fixes with the ARKit pose.
        var arkitRig = Go("ARKit", null, false);
        // The ARKit camera is a child of the inactive rig. ARCameraTracker holds it in a
        // non-public field, set by reflection.
        var arkitCamera = Go("ARKitCamera", arkitRig.transform).AddComponent<Camera>();
        SetPrivate(arkitCamera.gameObject.AddComponent<ARCameraTracker>(), "trackedCamera", arkitCamera);
        // The controller sits on an active root object outside the rig, so it exists while the rig
        // stays hidden.
        var arkit = Go("ARKitTracking").AddComponent<ARKitController>();
        arkit.ARKIT_parent = arkitRig;
        arkit.ARKitCamera = arkitCamera.gameObject;
        arkit.ARCameraManager = Go("ARCameraManager", arkitRig.transform);
        arkit.ARCameraManager.AddComponent<UnityEngine.XR.iOS.UnityARCameraManager>();
        // The status panel is an Image on the canvas with one child Text.
        arkit.panel_arkit_status_info = Img(canvas, "ARKitStatusPanel").gameObject;
        Txt(arkit.panel_arkit_status_info.transform, "ARKitStatusText");
        // Hybrid tracking and its log controller share the ARKitTracking object.
        arkit.gameObject.AddComponent<HybridTrackingController>();
        arkit.gameObject.AddComponent<LOGControllerIMC>();

        // Calibration: the panel is saved hidden (its first close must not restore scales).
        var calibration = Go("Calibration", canvas).AddComponent<ReferencePointCalibrationController>();
        // Pin is child 0 of the panel, followed by the two texts.
        var calibrationPanel = Go("CalibrationPanel", calibration.transform, false);
        Img(calibrationPanel.transform, "Pin");
        // Reuses the calibration camera built in the 3D section.
        calibration.calibrationCamera = calibrationCamera;
        calibration.calibrationPanel = calibrationPanel;
        calibration.actualReferencePointText = Txt(calibrationPanel.transform, "ActualReferencePointText");
        calibration.pointSelectedOnMapText = Txt(calibrationPanel.transform, "PointSelectedOnMapText");
        calibration.statusBarUIController = statusBar;
        // Starting scale value for the calibration controller.
        calibration.initialLocalScale = 1;

        // The five buttons: generated under this object from the prefab, whose Images are
        // [0] itself, [1] frame, [2] icon, and whose child 2 is the disabled overlay.
        var fiveButtonsGo = Go("FiveButtons", canvas);
        var fiveButtons = fiveButtonsGo.AddComponent<FiveButtonsUIController>();
        // EasyDiveController shares the FiveButtons object.
        fiveButtonsGo.AddComponent<EasyDiveController>();
        fiveButtons.panelsController = panelsController;
        fiveButtons.referencePointCalibrationController = calibration;
        fiveButtons.buttonPrefab = Prefab("Button", b =>
        {
            // Ui adds the 200 by 80 RectTransform before the other components.
            Ui(b, 200, 80);
            b.AddComponent<Image>();
            b.AddComponent<Button>();
            b.AddComponent<LayoutElement>();
            // Children are made in call order: Frame 0, Icon 1, Disabled 2, Label 3. Reordering
            // these calls shifts the indexes the comment above relies on.
            Theme(Img(b.transform, "Frame").gameObject, ColorThemeController.ColorTheme.LIGHTER);
            Img(b.transform, "Icon");
            Img(b.transform, "Disabled");
            Txt(b.transform, "Label");
        });
        EngineRuntime.ButtonBar = fiveButtonsGo.transform;

        // Comes after the five buttons and receives the EventSystem created earlier.
        BuildAdvancedSettings(canvas, eventSystem);

        // Last, so the five buttons exist before the boot panel starts the boot chain.
        Go("Boot", canvas).AddComponent<BootController>().panelsController = panelsController;

        // POI pins handed out by Resources.Load.
        var general = new[] { NewMaterial(), NewMaterial() };
        // Each of the three pins gets these same instances. A change to one material therefore
        // shows on every pin that uses it.
        var photoMaterials = new[] { NewMaterial(), NewMaterial(), NewMaterial(), NewMaterial() };
        var first = NewMaterial();
        // Registered under one path prefix, one prefab per pin name.
        foreach (var pin in new[] { "POI", "SketchNotePOI", "TextualNotePOI" })
            EngineRuntime.RegisterPrefab("Prefabs/3D/POI-Pins/POIs/" + pin, PoiPin(pin, general, photoMaterials, first));
    }

    /// <summary>
    /// The settings panel: each InputField sits in a row (its parent) that hides with it; the
    /// reference point fields sit one level deeper, in cells of the reference point row.
    /// </summary>
    static void BuildAdvancedSettings(Transform canvas, EventSystem eventSystem)
    {
        // The settings button and the themed background sit beside the panel, not inside it.
        var root = Go("AdvancedSettings", canvas);
        var settings = root.AddComponent<AdvancedSettingsController>();
        settings.advancedSettingsButton = Btn(root.transform, "AdvancedSettingsButton", "Advanced Settings (D)");
        settings.background = Img(root.transform, "Background").gameObject;
        Theme(settings.background, ColorThemeController.ColorTheme.DARKER);
        var panel = Go("AdvancedSettingsPanel", root.transform);
        settings.advancedSettingsPanel = panel;
        Txt(panel.transform, "Title", "Advanced Settings");
        var typeRow = Row(panel.transform, "BoardTypeRow", "Computer board type");
        // The dropdown's caption is a child Text named Caption.
        settings.dropdownComputerBoardType = Go("BoardType", typeRow).AddComponent<Dropdown>();
        settings.dropdownComputerBoardType.captionText = Txt(settings.dropdownComputerBoardType.transform, "Caption");
        // Row returns the row's transform, Go creates the control object in it, and Field turns
        // that object into an InputField.
        settings.computerBoardIp = Field(Go("BoardIp", Row(panel.transform, "BoardIpRow", "Computer board IP")));
        settings.tcpPort = Field(Go("TcpPort", Row(panel.transform, "TcpPortRow", "TCP port")));
        settings.udpPort = Field(Go("UdpPort", Row(panel.transform, "UdpPortRow", "UDP port")));
        var pointRow = Row(panel.transform, "ReferencePointRow", "Reference point");
        // The N, E and D cells are rows inside the reference point row, each holding its own
        // field.
        settings.referenceN = Field(Go("ReferenceN", Row(pointRow, "N", "N")));
        settings.referenceE = Field(Go("ReferenceE", Row(pointRow, "E", "E")));
        settings.referenceD = Field(Go("ReferenceD", Row(pointRow, "D", "D")));
        settings.externalCameraUrl = Field(Go("CameraUrl", Row(panel.transform, "CameraUrlRow", "External camera URL")));
        settings.ixvavoCloudIp = Field(Go("CloudAddress", Row(panel.transform, "CloudAddressRow", "Ixvavo Cloud address")));
        settings.saveButton = Btn(panel.transform, "SaveButton", "Save (Return)");
        settings.cancelButton = Btn(panel.transform, "CancelButton", "Cancel (Escape)");

        // Navigation to the right links the editable fields in a ring (the reference point fields
        // are read-only); the first field is the EventSystem's first selected object.
        var order = new Selectable[] { settings.computerBoardIp, settings.tcpPort, settings.udpPort, settings.externalCameraUrl, settings.ixvavoCloudIp };
        // For example, with five fields, i = 4 gives (4 + 1) % 5 = 0, so moving right from the
        // cloud address wraps back to the board IP. Only selectOnRight is set; the other
        // directions stay unset.
        for (int i = 0; i < order.Length; i++)
            order[i].navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = order[(i + 1) % order.Length] };
        // The board IP field is the first selected object.
        eventSystem.firstSelectedGameObject = settings.computerBoardIp.gameObject;
    }

    // ---- POI pin and AR session prefabs

    static GameObject PoiPin(string name, Material[] general, Material[] photo, Material first)
    {
        // The pin root comes from the runtime's prefab factory.
        var root = EngineRuntime.CreatePrefab(name);
        var top = Go("OnlyTopView", root.transform);
        top.tag = ZoomInsensitive;
        var third = Go("OnlyThirdView", root.transform);
        var pin = root.AddComponent<PoiController>();
        pin.onlyTopView = top;
        pin.onlyThirdView = third;
        // The top-view background and icon parts are also returned, so the pin controller holds
        // their objects.
        pin.topViewBackground = Part(top.transform, "Background", general[0]);
        pin.topViewIcon = Part(top.transform, "Icon", general[1]);
        // All five third-view parts render with general[0], the background material.
        foreach (var part in new[] { "Base", "Stem", "Head", "IconFront", "IconBack" })
            Part(third.transform, part, general[0]);
        pin.generalPoiBackgroundMaterial = general[0];
        pin.generalPoiIconMaterial = general[1];
        pin.photoPoiBackgroundMaterial = photo[0];
        pin.photoPoiIconMaterial = photo[1];
        pin.photoPoi3dMaterial = photo[2];
        pin.photoPoi3dIconMaterial = photo[3];
        // The first-POI icon material is a single instance shared by all pins.
        pin.firstPoiIconMaterial = first;
        return root;
    }

    /// <summary>ARCoreController's session prefab: the session, its camera at child 0.</summary>
    static GameObject ARCoreSessionPrefab()
    {
        // ARCamera is the only child of ARCoreDevice, so it is child 0.
        return Prefab("ARCoreDevice", s => { s.AddComponent<ARCoreSession>(); Go("ARCamera", s.transform).AddComponent<Camera>(); });
    }

    // ---- small builders

    static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false to SetParent keeps the local transform values, so positions are relative
        // to the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        // Inactive objects are returned already disabled.
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Convenience overload for parenting to a GameObject.
    /// </summary>
    static GameObject Go(string name, GameObject parent) => Go(name, parent.transform);

    /// <summary>A UI object with a RectTransform of the given size.</summary>
    static GameObject Ui(string name, Transform parent, float width, float height) => Ui(Go(name, parent), width, height);

    static GameObject Ui(GameObject go, float width, float height)
    {
        // Adds a RectTransform only when the object has none, then sets its size.
        var rect = go.GetComponent<RectTransform>() ?? go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        return go;
    }

    static Text Txt(Transform parent, string name, string text = "")
    {
        // The text defaults to an empty string.
        var t = Go(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// An object with one Image, named as given.
    /// </summary>
    static Image Img(Transform parent, string name) => Go(name, parent).AddComponent<Image>();

    static Button Btn(Transform parent, string name, string label)
    {
        var go = Go(name, parent);
        // The Image is added before the Button, and the label is child 0.
        go.AddComponent<Image>();
        Txt(go.transform, "Label", label);
        return go.AddComponent<Button>();
    }

    /// <summary>A labelled row; returns its transform, the parent of the row's control.</summary>
    static Transform Row(Transform parent, string name, string label)
    {
        // The label is child 0, so the control Go adds afterwards is child 1.
        var row = Go(name, parent).transform;
        Txt(row, "Label", label);
        return row;
    }

    static InputField Field(GameObject go, string placeholder = "")
    {
        go.AddComponent<Image>();
        var field = go.AddComponent<InputField>();
        field.placeholder = Txt(go.transform, "Placeholder", placeholder);
        field.textComponent = Txt(go.transform, "Text");
        return field;
    }

    static GameObject Prefab(string name, Action<GameObject> fill)
    {
        // fill runs on the root before it is returned, so callers receive a finished prefab.
        var root = EngineRuntime.CreatePrefab(name);
        fill(root);
        return root;
    }

    static Camera CameraGo(string name, Transform parent, Vector3 position, float size, float depth)
    {
        // A parented camera keeps its identity local rotation; an unparented one is turned 90
        // degrees about X to look straight down.
        var go = Go(name, parent);
        go.transform.localPosition = position;
        if (parent == null) go.transform.rotation = Quaternion.Euler(90, 0, 0);
        var camera = go.AddComponent<Camera>();
        // Orthographic by default, sized by size; a caller may switch it to perspective
        // afterwards.
        camera.orthographic = true;
        camera.orthographicSize = size;
        camera.depth = depth;
        return camera;
    }

    static GameObject Part(Transform parent, string name, Material material)
    {
        // One MeshRenderer on a new child, with the given shared material.
        var go = Go(name, parent);
        go.AddComponent<MeshRenderer>().sharedMaterial = material;
        return go;
    }

    static LineRenderer Line(Transform parent, string name)
    {
        var line = Go(name, parent).AddComponent<LineRenderer>();
        // Every Line gets a fresh material of its own.
        line.sharedMaterial = NewMaterial();
        return line;
    }

    /// <summary>
    /// Each call creates a new Standard material instance, so two calls never share one.
    /// </summary>
    static Material NewMaterial() => new Material(Shader.Find("Standard"));

    /// <summary>
    /// The theme is stored on a ColorThemeController added to the object.
    /// </summary>
    static void Theme(GameObject go, ColorThemeController.ColorTheme theme) => go.AddComponent<ColorThemeController>().graphicColor = theme;

    /// <summary>A plain sticker picture (a coloured disc) for the sketch panel's sticker buttons.</summary>
    static Texture2D StickerTexture(int index)
    {
        // Index must be 0, 1 or 2, or colors[index] throws.
        var colors = new[] { new Color(1, 0, 0, 1), new Color(0, 0.6f, 0, 1), new Color(0, 0, 1, 1) };
        const int size = 64;
        // Every sticker is 64 by 64. In DrawingCanvas's 512 by 512 canvas each cell is 512 / 3 =
        // 170 pixels, and its scale is capped at 1, so the sticker is drawn unscaled.
        var texture = new Texture2D(size, size);
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                pixels[y * size + x] = (x - 32) * (x - 32) + (y - 32) * (y - 32) < 900 ? colors[index] : new Color(0, 0, 0, 0);
        texture.SetPixels(pixels);
        // Apply uploads the pixels set above.
        texture.Apply();
        return texture;
    }

    /// <summary>Sets a [SerializeField] private field, as the scene file does.</summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
