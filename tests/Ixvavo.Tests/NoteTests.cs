/*
 * Checks text, sketch and photo notes, tablet camera shots and the POI info panel through a booted
 * Sim. Dive boots a project with the cloud and a board of a chosen type, starts plan 100, moves
 * into navigation and waits for "Acoustic Tracking". MoveTo sends a north-east-depth line to the
 * board and waits until the position panel shows it. The saved notes are then read from the single
 * dive session folder under the Sim's data directory, through Session and Tag, and the matching
 * objects under POIs are checked. Keys map to the bar buttons in order (return, up, down, left,
 * right), so "up" from navigation opens the notes bar.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ixvavo.Core.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using P = ProjectManager.PROJECT_TYPES;
using BoardType = Ixvavo.Core.Helpers.IxvavoSettings.COMPUTER_BOARD_TYPE;

public class NoteTests
{
    /// <summary>A tablet booted with the cloud and a board stand-in, navigating dive plan 100.</summary>
    static Sim Dive(P project = P.GARBERO, BoardType type = BoardType.SEATRAC, bool vio = false)
    {
        // The callback edits the settings before boot, which is how the board type is chosen.
        var sim = new Sim(s => s.computerBoardType = type).WithCloud().WithBoard();
        // If booting or the wait fails, the Sim is disposed and the exception rethrown, because
        // the caller's using never receives the object.
        try
        {
            sim.Boot(project).Keys("return", "Start | Quit");
            if (vio) sim.Press("down");   // FENRODOR's start menu: Vio Disabled -> Enabled
            sim.Press("left");
            Assert.True(sim.UntilScreen("Acoustic Tracking"), sim.Screen);
        }
        catch (Exception) { sim.Dispose(); throw; }
        return sim;
    }

    // A `north east depth` line typed on the board, waited for on the position panel.
    static void MoveTo(Sim sim, string ned)
    {
        sim.Board.Send(ned);
        // Each value is formatted as the panel shows it, with the invariant culture: "5" becomes
        // "5.00" and "0.5" becomes "0.50".
        var n = ned.Split(' ').Select(v => Num(v).ToString("0.00", CultureInfo.InvariantCulture)).ToArray();
        Assert.True(sim.UntilScreen($"N={n[0]} E={n[1]} D={n[2]}"), sim.Screen);
    }

    /// <summary>
    /// Single() throws unless exactly one dive session folder exists, so each test needs a fresh
    /// data directory.
    /// </summary>
    static string Session(Sim sim, string path) => Path.Combine(Directory.GetDirectories(Path.Combine(sim.Data, "ixvavo", "data_cache", "dive_sessions")).Single(), path);

    /// <summary>
    /// Returns the rest of the first line that starts with "[tag]:". For "comment", tag.Length + 3
    /// = 10 skips "[comment]:".
    /// </summary>
    static string Tag(Sim sim, string file, string tag) => File.ReadAllLines(Session(sim, file)).First(l => l.StartsWith("[" + tag + "]:")).Substring(tag.Length + 3);

    static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    static Texture2D Jpg(string path)
    {
        // LoadImage resizes the texture to the decoded image, so the 2x2 size does not matter.
        var t = new Texture2D(2, 2);
        Assert.True(t.LoadImage(File.ReadAllBytes(path)));
        return t;
    }

    /// <summary>
    /// The per-channel threshold of 0.95 accepts near-white pixels, allowing for JPEG compression
    /// shifting pure white.
    /// </summary>
    static bool White(Color c) => c.r > 0.95f && c.g > 0.95f && c.b > 0.95f;

    [Fact]
    public void TextNoteIsSavedWithTheDiversGpsAndPinned_CancelAndEmptyTextSaveNothing()
    {
        using var sim = Dive();
        MoveTo(sim, "5 5 10");
        // Opens Notes, then Text, then taps the text field and types four keys.
        sim.Press("up", "up", "tap Canvas/Panels/TextualPoiPanel", "H", "i", "space", "!");
        Assert.Contains("Canvas/Panels/TextualPoiPanel/Text: Hi !", sim.Screen);
        sim.Press("up");
        string Info(string tag) => Tag(sim, "textual_notes/0/info.txt", tag);
        Assert.Equal("Hi !", Info("comment"));
        // 5 m north and 5 m east of the maps' world reference point (44.3, 9.21), 10 m down.
        Assert.Equal((44.300045, 9.210063, -10), (Math.Round(Num(Info("latitude")), 6), Math.Round(Num(Info("longitude")), 6), Num(Info("altitude"))));
        // The sensors field holds a JSON object whose first key is water_temperature.
        Assert.StartsWith("{\"water_temperature\":", Info("sensors"));
        // North 5, east 5, depth 10 maps to (east, -depth, north) = (5, -10, 5). The first note
        // object is named new_0.
        Assert.Equal(new Vector3(5, -10, 5), GameObject.Find("POIs/TextualNotes/new_0").transform.position);

        sim.Press("up", "tap Canvas/Panels/TextualPoiPanel", "x", "down");   // Cancel
        sim.Press("up", "up");                                              // Save with nothing typed
        Assert.Equal("[buttons] Sketch | Text | Photo | () | Back", sim.Buttons);
        // No folder 1 exists, which shows that neither the cancelled note nor the empty note was
        // stored.
        Assert.False(Directory.Exists(Session(sim, "textual_notes/1")));
        Assert.Null(GameObject.Find("POIs/TextualNotes/new_1"));
    }

    [Fact]
    public void SketchNoteHoldsTheCanvasWithTheToggledStickers_WhiteWhenNothingDrawn()
    {
        using var sim = Dive();
        MoveTo(sim, "2 -3 4");
        const string panel = "tap Canvas/Panels/SketchPoiPanel/";
        // Opens Notes and then Sketch, toggles sticker 2 on, toggles sticker 3 on and off, then
        // saves.
        sim.Press("up", "return", panel + "Sticker2", panel + "Sticker3", panel + "Sticker3", "up");
        // A second sketch is saved with nothing drawn, which gives sketch_notes/1.
        sim.Press("return", "up");
        var drawn = Jpg(Session(sim, "sketch_notes/0/image.jpg"));
        Assert.Equal((512, 512), (drawn.width, drawn.height));
        // Sticker 2 (green) in the first cell of the 3x3 grid; sticker 3 was toggled off again.
        var c = drawn.GetPixel(85, 425);
        Assert.True(c.g > 0.4f && c.r < 0.2f && c.b < 0.2f, c.ToString());
        // (256, 425) is the centre of the second cell, where sticker 3 would be, and (10, 10) is
        // near the bottom-left corner.
        Assert.True(White(drawn.GetPixel(256, 425)) && White(drawn.GetPixel(10, 10)));
        Assert.True(Jpg(Session(sim, "sketch_notes/1/image.jpg")).GetPixels().All(White));
        Assert.Equal(44.300018, Math.Round(Num(Tag(sim, "sketch_notes/1/info.txt", "latitude")), 6));
        // North 2, east -3, depth 4 maps to (-3, -4, 2).
        Assert.Equal(new Vector3(-3, -4, 2), GameObject.Find("POIs/SketchNotes/new_1").transform.position);
    }

    [Fact]
    public void PhotoNoteHoldsTheCameraFrameAndTheBoardsGps()
    {
        using var sim = Dive(type: BoardType.WSENSE);   // a board that reports GPS
        MoveTo(sim, "5 5 10");
        sim.Press("up", "down", "up");
        var photo = Jpg(Session(sim, "photos/recreative/0/image.jpg"));
        Assert.Equal((1920, 1080), (photo.width, photo.height));
        string Info(string tag) => Tag(sim, "photos/recreative/0/info.txt", tag);
        Assert.Equal(("recreative", "44.3000449", "9.2100628"), (Info("type"), Info("latitude"), Info("longitude")));
        // The photo object is checked to within 0.1 rather than for exact equality.
        Assert.True(Vector3.Distance(new Vector3(5, -10, 5), GameObject.Find("POIs/Photos/new_0").transform.position) < 0.1f);
    }

    [Fact]
    public void TabletCameraShootStoresAPhotoPoiAndShowsItsPreviewForFiveSeconds()
    {
        using var sim = Dive(P.GARSATIA);
        // Down presses Camera, the third navigation button.
        sim.Press("down");
        Assert.Equal("[buttons] () | () | () | Shoot | Back", sim.Buttons);
        var preview = GameObject.Find("Canvas/Panels/TabletCameraPanel").GetComponent<TabletCameraPanelController>().lastShootPreview;
        // Left presses Shoot, the fourth button.
        sim.Press("left");
        var shot = DateTime.Now;
        Assert.True(preview.activeInHierarchy);
        Assert.Equal(1920, Jpg(Session(sim, "photos/recreative/0/image.jpg")).width);
        Assert.NotNull(GameObject.Find("POIs/Photos/new_0"));
        Assert.True(sim.Until(() => !preview.activeSelf, 10));
        // The preview must hide between 4.5 and 7 s after the shot, allowing some slack around
        // five seconds.
        Assert.InRange((DateTime.Now - shot).TotalSeconds, 4.5, 7);
    }

    [Fact]
    public void TabletCameraShootsFromTheVioCameraWhenVioRuns()
    {
        using var sim = Dive(P.FENRODOR, vio: true);
        sim.Press("right", "return", "left");   // Other, Camera, Shoot
        Assert.True(Managers.trackingManager.isVioSupported());
        Assert.Equal(1080, Jpg(Session(sim, "photos/recreative/0/image.jpg")).height);
        Assert.NotNull(GameObject.Find("POIs/Photos/new_0"));
    }

    [Fact]
    public void PoiInfoShowsTheNearestPoiInTheCurrentLanguageAndIsDisabledFarFromEveryPoi()
    {
        using var sim = Dive(P.GARSATIA);
        // Far from every POI, POI info is disabled.
        MoveTo(sim, "30 30 10");
        Assert.StartsWith("[buttons] View Mode | (POI info) | Camera", sim.Buttons);
        MoveTo(sim, "0.5 0.5 6");   // 0.7 units from POI 1001
        Assert.True(sim.Until(() => sim.Buttons.StartsWith("[buttons] View Mode | POI info | Camera")), sim.Screen);
        // Up opens POI info.
        sim.Press("up");
        Assert.Contains("Content/Title: Mooring buoy\n", sim.Screen);
        Assert.Contains("Content/Description: Start and end of the dive.", sim.Screen);
        Assert.NotNull(GameObject.Find("Canvas/Panels/PoiInfoPanel/ScrollView/Content/Image").GetComponent<Image>().sprite);
        var scroll = GameObject.Find("Canvas/Panels/PoiInfoPanel/ScrollView").GetComponent<ScrollRect>();
        sim.Press("left");   // Scroll Down: 250 of the content's 1000 pixels
        // The normalized position is 1 at the top, so one Scroll Down step leaves 0.75.
        Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);
        sim.Press("down");
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);

        // Up switches the language, and its label shows the current one.
        sim.Press("up");
        Assert.Contains("Content/Title: Boa d'ormeggio\n", sim.Screen);
        Assert.Contains("Content/Description: Inizio e fine dell'immersione.", sim.Screen);
        Assert.Equal("[buttons] () | Italian | Scroll Up | Scroll Down | Back", sim.Buttons);
        // The language choice is written to the settings file straight away.
        Assert.Contains("\"currentLanguage\": \"itIT\"", File.ReadAllText(Path.Combine(sim.Data, IxvavoSettings.SETTINGS_FILE_NAME)));
        sim.Press("up");
        // Screen accumulates output, so the last Title line is the current one.
        Assert.EndsWith("Title: Mooring buoy", sim.Screen.Split('\n').Last(l => l.Contains("Content/Title")));
        Assert.Equal("[buttons] () | English | Scroll Up | Scroll Down | Back", sim.Buttons);

        sim.Press("right");
        MoveTo(sim, "30 30 10");
        Assert.True(sim.Until(() => sim.Buttons.StartsWith("[buttons] View Mode | (POI info) | Camera")), sim.Screen);
    }

    [Fact]
    public void NearestPoiIsTheClosestWithinFiveUnits()
    {
        using var sim = Dive();
        var pois = Managers.projectManager.selectedDiveProfile.itinerary_pois;
        var first = pois.Single(p => p.id == 1001);     // at (0,-6,0)
        var second = pois.Single(p => p.id == 1002);    // moved 4 units east of it
        second.x_model_coordinate = 4; second.y_model_coordinate = -6; second.z_model_coordinate = 0;
        // Positions are (east, -6, 0). At east 1 the distances are 1 and 3. At east 9.2 the second
        // POI is 5.2 away, past 5, so the result is null. At east 8.8 it is 4.8 away, and at east
        // -4.8 the first is 4.8 away.
        foreach (var (ned, nearest) in new[] { ("0 1 6", first), ("0 3 6", second), ("0 9.2 6", null), ("0 8.8 6", second), ("0 -4.8 6", first) })
        {
            MoveTo(sim, ned);
            Assert.True(sim.Until(() => Managers.poiManager.ActualCloserPoi == nearest, 5), ned);
        }
    }
}
