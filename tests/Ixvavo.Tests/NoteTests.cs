using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Ixvavo.Core.Helpers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using P = ProjectManager.PROJECT_TYPES;

public class NoteTests
{
    /// <summary>A tablet booted with the cloud and a board stand-in, navigating dive plan 100.</summary>
    sealed class Dive : IDisposable
    {
        public readonly Sim Sim;
        readonly Host cloud, board;

        public Dive(P project = P.GARBERO, string type = "seatrac", bool vio = false)
        {
            int c = Sim.FreePort(), tcp = Sim.FreePort(), udp = Sim.FreePort();
            Sim = new Sim(s => { s.ixvavoCloudIp = "127.0.0.1:" + c; s.computerBoardTcpPort = tcp; s.computerBoardUdpPort = udp;
                s.computerBoardType = Enum.Parse<IxvavoSettings.COMPUTER_BOARD_TYPE>(type, true); });
            cloud = new Host("cloud", "--port", c.ToString(), "--store", Path.Combine(Sim.Data, "store"));
            board = new Host("board", type, "--tcp", tcp.ToString(), "--udp", udp.ToString());
            try { Boot(project, vio); } catch (Exception) { Dispose(); throw; }
        }

        void Boot(P project, bool vio)
        {
            Sim.Start(project);
            foreach (var (wait, key) in new[] { ("Select an Underwater Site", "return"), ("Select | Scroll Up | Scroll Down | Back", "return"),
                ("Press the start button", "left"), ("Acoustic Tracking", null) })
            {
                Assert.True(Sim.UntilScreen(wait), Sim.Screen);
                if (vio && key == "left") Sim.Press("down");   // FENRODOR's start menu: Vio Disabled -> Enabled
                if (key != null) Sim.Press(key);
            }
        }

        // A `north east depth` line typed on the board, waited for on the position panel.
        public void MoveTo(string ned)
        {
            board.Send(ned);
            var n = ned.Split(' ').Select(v => Num(v).ToString("0.00", CultureInfo.InvariantCulture)).ToArray();
            Assert.True(Sim.UntilScreen($"N={n[0]} E={n[1]} D={n[2]}"), Sim.Screen);
        }

        public void Keys(params string[] keys) { foreach (var k in keys) Sim.Press(k); }

        public string Session(string path) => Path.Combine(Directory.GetDirectories(Path.Combine(Sim.Data, "ixvavo", "data_cache", "dive_sessions")).Single(), path);

        public string Tag(string file, string tag) => File.ReadAllLines(Session(file)).First(l => l.StartsWith("[" + tag + "]:")).Substring(tag.Length + 3);

        public string Bar => Sim.Screen.Split('\n').Last(l => l.StartsWith("[buttons]"));

        public void Dispose() { Sim.Dispose(); board.Dispose(); cloud.Dispose(); }
    }

    static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    static Texture2D Jpg(string path)
    {
        var t = new Texture2D(2, 2);
        Assert.True(t.LoadImage(File.ReadAllBytes(path)));
        return t;
    }

    static bool White(Color c) => c.r > 0.95f && c.g > 0.95f && c.b > 0.95f;

    [Fact]
    public void TextNoteIsSavedWithTheDiversGpsAndPinned_CancelAndEmptyTextSaveNothing()
    {
        using var d = new Dive();
        d.MoveTo("5 5 10");
        d.Keys("up", "up", "tap Canvas/Panels/TextualPoiPanel", "H", "i", "space", "!");
        Assert.Contains("Canvas/Panels/TextualPoiPanel/Text: Hi !", d.Sim.Screen);
        d.Keys("up");
        string Info(string tag) => d.Tag("textual_notes/0/info.txt", tag);
        Assert.Equal("Hi !", Info("comment"));
        // 5 m north and 5 m east of the maps' world reference point (44.3, 9.21), 10 m down.
        Assert.Equal((44.300045, 9.210063, -10), (Math.Round(Num(Info("latitude")), 6), Math.Round(Num(Info("longitude")), 6), Num(Info("altitude"))));
        Assert.StartsWith("{\"water_temperature\":", Info("sensors"));
        Assert.Equal(new Vector3(5, -10, 5), GameObject.Find("POIs/TextualNotes/new_0").transform.position);

        d.Keys("up", "tap Canvas/Panels/TextualPoiPanel", "x", "down");   // Cancel
        d.Keys("up", "up");                                              // Save with nothing typed
        Assert.Equal("[buttons] Sketch | Text | Photo | () | Back", d.Bar);
        Assert.False(Directory.Exists(d.Session("textual_notes/1")));
        Assert.Null(GameObject.Find("POIs/TextualNotes/new_1"));
    }

    [Fact]
    public void SketchNoteHoldsTheCanvasWithTheToggledStickers_WhiteWhenNothingDrawn()
    {
        using var d = new Dive();
        d.MoveTo("2 -3 4");
        const string panel = "tap Canvas/Panels/SketchPoiPanel/";
        d.Keys("up", "return", panel + "Sticker2", panel + "Sticker3", panel + "Sticker3", "up");
        d.Keys("return", "up");
        var drawn = Jpg(d.Session("sketch_notes/0/image.jpg"));
        Assert.Equal((512, 512), (drawn.width, drawn.height));
        // Sticker 2 (green) in the first cell of the 3x3 grid; sticker 3 was toggled off again.
        var c = drawn.GetPixel(85, 425);
        Assert.True(c.g > 0.4f && c.r < 0.2f && c.b < 0.2f, c.ToString());
        Assert.True(White(drawn.GetPixel(256, 425)) && White(drawn.GetPixel(10, 10)));
        Assert.True(Jpg(d.Session("sketch_notes/1/image.jpg")).GetPixels().All(White));
        Assert.Equal(44.300018, Math.Round(Num(d.Tag("sketch_notes/1/info.txt", "latitude")), 6));
        Assert.Equal(new Vector3(-3, -4, 2), GameObject.Find("POIs/SketchNotes/new_1").transform.position);
    }

    [Fact]
    public void PhotoNoteHoldsTheCameraFrameAndTheBoardsGps()
    {
        using var d = new Dive(type: "wsense");   // a board that reports GPS
        d.MoveTo("5 5 10");
        d.Keys("up", "down", "up");
        var photo = Jpg(d.Session("photos/recreative/0/image.jpg"));
        Assert.Equal((1920, 1080), (photo.width, photo.height));
        string Info(string tag) => d.Tag("photos/recreative/0/info.txt", tag);
        Assert.Equal(("recreative", "44.3000449", "9.2100628"), (Info("type"), Info("latitude"), Info("longitude")));
        Assert.True(Vector3.Distance(new Vector3(5, -10, 5), GameObject.Find("POIs/Photos/new_0").transform.position) < 0.1f);
    }

    [Fact]
    public void TabletCameraShootStoresAPhotoPoiAndShowsItsPreviewForFiveSeconds()
    {
        using var d = new Dive(P.GARSATIA);
        d.Keys("down");
        Assert.Equal("[buttons] () | () | () | Shoot | Back", d.Bar);
        var preview = GameObject.Find("Canvas/Panels/TabletCameraPanel").GetComponent<TabletCameraPanelController>().lastShootPreview;
        d.Keys("left");
        var shot = DateTime.Now;
        Assert.True(preview.activeInHierarchy);
        Assert.Equal(1920, Jpg(d.Session("photos/recreative/0/image.jpg")).width);
        Assert.NotNull(GameObject.Find("POIs/Photos/new_0"));
        Assert.True(d.Sim.Until(() => !preview.activeSelf, 10));
        Assert.InRange((DateTime.Now - shot).TotalSeconds, 4.5, 7);
    }

    [Fact]
    public void TabletCameraShootsFromTheVioCameraWhenVioRuns()
    {
        using var d = new Dive(P.FENRODOR, vio: true);
        d.Keys("right", "return", "left");   // Other, Camera, Shoot
        Assert.True(Managers.trackingManager.isVioSupported());
        Assert.Equal(1080, Jpg(d.Session("photos/recreative/0/image.jpg")).height);
        Assert.NotNull(GameObject.Find("POIs/Photos/new_0"));
    }

    [Fact]
    public void PoiInfoShowsTheNearestPoiInTheCurrentLanguageAndIsDisabledFarFromEveryPoi()
    {
        using var d = new Dive(P.GARSATIA);
        d.MoveTo("30 30 10");
        Assert.StartsWith("[buttons] View Mode | (POI info) | Camera", d.Bar);
        d.MoveTo("0.5 0.5 6");   // 0.7 units from POI 1001
        Assert.True(d.Sim.Until(() => d.Bar.StartsWith("[buttons] View Mode | POI info | Camera")), d.Sim.Screen);
        d.Keys("up");
        Assert.Contains("Content/Title: Mooring buoy\n", d.Sim.Screen);
        Assert.Contains("Content/Description: Start and end of the dive.", d.Sim.Screen);
        Assert.NotNull(GameObject.Find("Canvas/Panels/PoiInfoPanel/ScrollView/Content/Image").GetComponent<Image>().sprite);
        var scroll = GameObject.Find("Canvas/Panels/PoiInfoPanel/ScrollView").GetComponent<ScrollRect>();
        d.Keys("left");   // Scroll Down: 250 of the content's 1000 pixels
        Assert.Equal(0.75f, scroll.verticalNormalizedPosition, 3);
        d.Keys("down");
        Assert.Equal(1f, scroll.verticalNormalizedPosition, 3);

        d.Keys("up");
        Assert.Contains("Content/Title: Boa d'ormeggio\n", d.Sim.Screen);
        Assert.Contains("Content/Description: Inizio e fine dell'immersione.", d.Sim.Screen);
        Assert.Equal("[buttons] () | Italian | Scroll Up | Scroll Down | Back", d.Bar);
        Assert.Contains("\"currentLanguage\": \"itIT\"", File.ReadAllText(Path.Combine(d.Sim.Data, IxvavoSettings.SETTINGS_FILE_NAME)));
        d.Keys("up");
        Assert.EndsWith("Title: Mooring buoy", d.Sim.Screen.Split('\n').Last(l => l.Contains("Content/Title")));
        Assert.Equal("[buttons] () | English | Scroll Up | Scroll Down | Back", d.Bar);

        d.Keys("right");
        d.MoveTo("30 30 10");
        Assert.True(d.Sim.Until(() => d.Bar.StartsWith("[buttons] View Mode | (POI info) | Camera")), d.Sim.Screen);
    }

    [Fact]
    public void NearestPoiIsTheClosestWithinFiveUnits()
    {
        using var d = new Dive();
        var pois = Managers.projectManager.selectedDiveProfile.itinerary_pois;
        var first = pois.Single(p => p.id == 1001);     // at (0,-6,0)
        var second = pois.Single(p => p.id == 1002);    // moved 4 units east of it
        second.x_model_coordinate = 4; second.y_model_coordinate = -6; second.z_model_coordinate = 0;
        foreach (var (ned, nearest) in new[] { ("0 1 6", first), ("0 3 6", second), ("0 9.2 6", null), ("0 8.8 6", second), ("0 -4.8 6", first) })
        {
            d.MoveTo(ned);
            Assert.True(d.Sim.Until(() => Managers.poiManager.ActualCloserPoi == nearest, 5), ned);
        }
    }
}
