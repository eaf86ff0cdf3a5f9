/*
 * Drives the app end to end through a Sim with a cloud and a board attached: it presses keys, then
 * checks button labels, cameras, map layers, calibration results and tracked positions. Each test
 * calls Boot, which disposes any earlier Sim, builds a new one, sends a north-east-depth line to
 * the board, boots the project and starts a plan. Dispose, which xUnit calls after each test
 * because the class is IDisposable, releases the last Sim. The keys return, up, down, left and
 * right press the five bar buttons from first to last, as the label checks bear out. A disabled
 * entry is shown in parentheses.
 */
using System;
using Ixvavo.Core.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using P = ProjectManager.PROJECT_TYPES;

public sealed class NavigationTests : IDisposable
{
    /// <summary>
    /// Holds the Sim from the latest Boot. It stays null until the first Boot, which is why Dispose
    /// and Boot both use ?.
    /// </summary>
    Sim sim;

    public void Dispose() => sim?.Dispose();

    // Cloud and SEATRAC board stand-ins (the board at fix north east depth), first site, first or second plan, Start.
    void Boot(P project, string menu, string fix = "0 0 0", bool secondPlan = false)
    {
        // A test may boot twice, as the AR layers test does, so the earlier Sim is disposed before
        // it is replaced.
        sim?.Dispose();
        sim = new Sim().WithCloud().WithBoard();
        // The line is north, east and depth. For example, "10 4 3" later reads back as the
        // acoustic position (4, -3, 10), that is (east, -depth, north).
        sim.Board.Send(fix);
        sim.Boot(project);
        // Down moves from the first plan to the second before return confirms it.
        if (secondPlan) sim.Press("down");
        sim.Keys("return", "Start | Quit");
        // A null menu leaves the start menu open, which the tracking test needs so it can toggle
        // VIO there.
        if (menu != null) sim.Keys("left", menu);
    }

    /// <summary>
    /// An expression-bodied property, so every read asks the tracking manager again and sees the
    /// latest position.
    /// </summary>
    static Vector3 Acoustic => Managers.trackingManager.getAcousticPosition();

    [Fact]
    public void ViewModeSwitchesCamerasAndZoomsWithinBoundsOnlyInTopView()
    {
        Boot(P.GARBERO, Sim.Menu);
        Camera top = Managers.environmentManager.topCamera, third = Managers.environmentManager.thirdPersonCamera;
        sim.Keys("return", "[buttons] Top View | Zoom IN | Zoom OUT | Reset View | Back");
        // A higher Unity camera depth draws on top, so comparing depths shows which view is
        // active.
        Assert.True(top.depth > third.depth);
        sim.Keys("return", "[buttons] First Person | (Zoom IN) | (Zoom OUT) | (Reset View) | Back");
        Assert.True(third.depth > top.depth);
        sim.Keys("return", "[buttons] Top View | Zoom IN | Zoom OUT | Reset View | Back");

        Vector3 start = top.transform.position;
        Assert.Equal(20f, top.orthographicSize);
        // Ten steps of 2 from 20 would reach 0, which is below 1, so the size stops at 2 after
        // nine and the remaining presses change nothing.
        for (int i = 0; i < 12; i++) sim.Press("up");
        Assert.Equal(2f, top.orthographicSize); // steps of 2, never below 1
        // Thirty steps of 2 from 2 would reach 62, so the cap holds the size at 50.
        for (int i = 0; i < 30; i++) sim.Press("down");
        Assert.Equal(50f, top.orthographicSize); // never above 50
        top.transform.position += new Vector3(5, 0, 5); // a pan
        // Reset View undoes both the zoom and the pan, back to size 20 and the starting position.
        sim.Press("left");
        Assert.Equal(20f, top.orthographicSize);
        Assert.Equal(start, top.transform.position);
        sim.Keys("right", Sim.Menu);
    }

    [Fact]
    public void GridReplacesTheBasemapsAndPathAddsAPointEachSecond()
    {
        Boot(P.GARBERO, "Other");
        var env = Managers.environmentManager;
        // Grid is the second button (up) and Path is the third (down). Each label shows its
        // current state.
        sim.Keys("down", "[buttons] External Camera | Grid OFF | Path OFF | () | Back");
        sim.Keys("up", "| Grid ON | Path OFF |");
        // Grid and basemaps exclude each other: turning the grid on hides the basemaps, and
        // turning it off shows them again.
        Assert.True(env.grid.activeSelf);
        Assert.False(env.baseMapsParent.activeSelf);
        sim.Keys("up", "| Grid OFF |");
        Assert.False(env.grid.activeSelf);
        Assert.True(env.baseMapsParent.activeSelf);

        // The path is drawn by this LineRenderer, and positionCount is the number of points
        // recorded so far.
        var route = GameObject.Find("RouteLine").GetComponent<LineRenderer>();
        sim.Keys("down", "| Path ON |");
        Assert.True(sim.Until(() => route.positionCount == 1, 5));
        var first = DateTime.Now;
        Assert.True(sim.Until(() => route.positionCount == 2, 5));
        // Just under a second is accepted for the gap between the first and second points, to
        // allow for frame timing.
        Assert.True(DateTime.Now - first > TimeSpan.FromSeconds(0.9));
        sim.Keys("down", "| Path OFF |");
        // Turning the path off clears every point and also disables the diver's line tracking
        // controller.
        Assert.Equal(0, route.positionCount);
        Assert.False(env.diver.GetComponent<DiverLineTrackingController>().enabled);
    }

    [Fact]
    public void ArLayersSwitchBathymetryAndHypothesisOnlyWhenBothAreLoaded()
    {
        Boot(P.FENRODOR, "| Acoustic | Present | Other");
        Transform maps = Managers.environmentManager.baseMapsParent.transform;
        // Looks up child basemap_i by name, so Find fails if that basemap was not loaded.
        bool Shown(int i) => maps.Find("basemap_" + i).gameObject.activeSelf;
        Assert.True(Shown(0) && !Shown(1)); // plan 100: bathymetry, hypothesis
        // Left switches between Present and Past: Present shows basemap_0 and Past shows
        // basemap_1.
        sim.Keys("left", "| Acoustic | Past | Other");
        Assert.True(!Shown(0) && Shown(1));
        sim.Keys("left", "| Acoustic | Present | Other");
        Assert.True(Shown(0) && !Shown(1));

        // Plan 101 loads a single basemap, so the Present/Past switch is offered only as disabled.
        Boot(P.FENRODOR, "| Acoustic | (Present) | Other", secondPlan: true); // plan 101: bathymetry only
        Assert.Equal(1, Managers.environmentManager.baseMapsParent.transform.childCount);
    }

    [Fact]
    public void CalibrationStoresThePinAndShiftsTheReferencePointByTheAveragedFixes()
    {
        Boot(P.GARSATIA, "| Calibrate | Quit", "10 4 3");
        var calibration = GameObject.Find("Calibration").GetComponent<ReferencePointCalibrationController>();
        calibration.calibrationDuration = 3; // the scene's field: 3 s instead of 30
        // Reads the settings file afresh on every call, so it returns what was saved to disk
        // rather than the in-memory copy.
        Vector3 Saved() { var s = new IxvavoSettings(); s.readSettings(); return s.computerBoardReferencePoint; }
        // With the reference point still at the origin, the reading 10 4 3 maps to (4, -3, 10).
        Assert.True(sim.Until(() => Sim.Near(Acoustic, new Vector3(4, -3, 10), 0.01f)));

        sim.Keys("left", "[buttons] Move | Zoom IN | Zoom OUT | Confirm | Back");
        Assert.True(calibration.calibrationPanel.activeSelf);
        sim.Keys("return", "[buttons] Up | Down | Left | Right | Back");
        sim.Press("return");
        sim.Press("left"); // the pin 2 m north and 2 m east (a tenth of the size 20)
        Assert.Contains("Point selected on map | NED: N=2.00 E=2.00", sim.Screen);
        sim.Keys("right", "[buttons] Move | Zoom IN | Zoom OUT | Confirm | Back");
        // Zoom IN takes the calibration camera from 20 to 18, and the down that follows zooms back
        // out.
        sim.Press("up");
        Assert.Equal(18f, calibration.calibrationCamera.orthographicSize);
        sim.Press("down");

        sim.Keys("left", "[buttons] Set diver location | Set base location | () | () | Back");
        // Set base location stores the pin (north 2, east 2) as the reference point (2, 0, 2).
        sim.Press("up");
        Assert.True(sim.UntilScreen("Reference Point saved!"));
        Assert.Equal(new Vector3(2, 0, 2), Saved());
        // With the new reference point (2, 0, 2), the same reading becomes (4+2, -3, 10+2).
        Assert.True(sim.Until(() => Sim.Near(Acoustic, new Vector3(6, -3, 12), 0.01f))); // the next fixes follow

        sim.Keys("return", "[buttons] () | () | () | () | Cancel");
        sim.Keys("right", "[buttons] Move | Zoom IN | Zoom OUT | Confirm | Back");
        Assert.True(sim.UntilScreen("Calibration cancelled!"));
        // Set diver location averages the readings over calibrationDuration, which is 3 s here,
        // hence the 10 s wait below.
        sim.Keys("left", "[buttons] Set diver location");
        sim.Keys("return", "Cancel");
        Assert.True(sim.UntilScreen("Calibration completed!", 10));
        sim.Keys(null, "[buttons] Move | Zoom IN | Zoom OUT | Confirm | Back");
        // moved by the pin minus the averaged fixes: (2,0,2) + (2,0,2) - (6,-3,12), y kept 0
        Assert.True(Sim.Near(Saved(), new Vector3(-2, 0, -8), 0.01f));
        // With the reference point at (-2, 0, -8), the reading gives (4-2, -3, 10-8) = (2, -3, 2).
        Assert.True(sim.Until(() => Sim.Near(Acoustic, new Vector3(2, -3, 2), 0.01f))); // the diver at the pin
    }

    [Fact]
    public void TrackingModesCycleAndVioAndHybridFollowTheArCameraAndTheFixes()
    {
        Boot(P.FENRODOR, null, "10 4 3");
        var tracking = Managers.trackingManager;
        // On FENRODOR, VIO starts disabled and the start menu offers a toggle in the third slot.
        Assert.True(tracking.VioDisabledForDebug && sim.Buttons.Contains("| Vio Disabled | Start |"));
        sim.Keys("down", "[buttons] () | () | Vio Enabled | Start | Quit");
        Assert.False(tracking.VioDisabledForDebug);
        Input.compass.trueHeading = 90; // north a quarter turn from the AR session's axes
        Assert.True(sim.Until(() => Sim.Near(Acoustic, new Vector3(4, -3, 10), 0.01f)));

        sim.Keys("left", "| Acoustic | Present | Other");
        Assert.True(sim.UntilScreen("Vio Status: Tracking | Vio Problem: None"));
        // The VIO status background turns green while VIO is tracking.
        Assert.Equal(Color.green, GameObject.Find("VioStatusPanel/Background").GetComponent<Image>().color);

        // Hybrid (no signal quality from SEATRAC): the fix when VIO began tracking plus the VIO motion since.
        Assert.True(Sim.Near(tracking.getHybridPosition(), new Vector3(4, -3, 10), 0.01f));
        // The AR camera is the first child of ARCoreDevice. Rotating (1, 0, 2) by 90° about y
        // gives (2, 0, -1).
        GameObject.Find("ARCoreDevice").transform.GetChild(0).localPosition = new Vector3(1, 0, 2);
        Assert.True(Sim.Near(tracking.getVioPosition(), new Vector3(2, 0, -1), 0.01f));
        // The hybrid position is the board reading plus the VIO motion: (4, -3, 10) + (2, 0, -1) =
        // (6, -3, 9).
        Assert.True(Sim.Near(tracking.getHybridPosition(), new Vector3(6, -3, 9), 0.01f));

        sim.Keys("down", "| VIO | Present |");
        // The VIO position (2, 0, -1) is shown as N = z, E = x, D = -y. The D is the negated zero
        // y.
        Assert.True(sim.UntilScreen("VIO Tracking | NED: N=-1.00 E=2.00 D=-0.00"));
        sim.Keys("down", "| Hybrid | Present |");
        // (6, -3, 9) reads as N=9, E=6, D=3.
        Assert.True(sim.UntilScreen("Hybrid Tracking | NED: N=9.00 E=6.00 D=3.00"));
        // VIO tracking lost, then regained still 2.2 m from its origin: the hybrid snaps back to the fix.
        var session = GameObject.Find("ARCoreDevice").GetComponent<GoogleARCore.ARCoreSession>();
        session.enabled = false;
        // With the session off, the hybrid position shows only the board reading (4, -3, 10).
        Assert.True(sim.UntilScreen("Hybrid Tracking | NED: N=10.00 E=4.00 D=3.00"));
        session.enabled = true;
        Assert.True(sim.Until(() => tracking.vioController.isTracking()));
        // A condition that never holds makes this call a plain 0.2 s wait.
        sim.Until(() => false, 0.2);
        // The camera is still at (1, 0, 2), √5 ≈ 2.24 m from its origin, yet the hybrid position
        // equals the board reading.
        Assert.True(Sim.Near(tracking.getHybridPosition(), new Vector3(4, -3, 10), 0.01f), tracking.getHybridPosition().ToString());
        sim.Keys("down", "| Acoustic | Present |");

        // Calibrating again facing north, the readings on both sides of 0/360 give north: the pose is not turned.
        Input.compass.trueHeading = 359;
        // A plain average of 359 and 1 would be 180 and would flip the pose, so the expected (1,
        // 0, 2) rules that out.
        tracking.vioController.initVioEngine();
        Input.compass.trueHeading = 1;
        tracking.vioController.getVioCamera().transform.localPosition = new Vector3(1, 0, 2);
        Assert.True(sim.Until(() => Sim.Near(tracking.getVioPosition(), new Vector3(1, 0, 2)), 5), tracking.getVioPosition().ToString());
    }
}
