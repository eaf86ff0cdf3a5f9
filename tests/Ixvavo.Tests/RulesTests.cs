/*
 * Checks single rules of the app, some directly and some on a started Sim. The topics are the
 * rotation matrices, the five-button bar, the status bar, chained web coroutines against a cloud
 * host, UTM and Unity/GPS conversion, delivery of events across threads, language persistence and
 * SEATRAC positions. The Sim tests call Start and dispose the Sim through using. The event tests
 * remove their listeners in finally, so a failure does not leave a listener behind.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Ixvavo.Core.Enums;
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.Network;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Ixvavo.Core.Helpers.SRT.GeoConverterHelper;
using static Ixvavo.Core.Helpers.SRT.SRTransformerHelper;
using GPS = Ixvavo.Core.Models.GPSCoordinate;
using WorldRef = Ixvavo.Core.Models.WorldUnityReferencePoint;

public class RulesTests
{
    static Vector3 R(Vector3 v, float[,] m) => rotate3DPointUsingRorationMatrix(v, m);
    /// <summary>
    /// Compares the distance between the two vectors to the tolerance and puts both values in the
    /// failure message.
    /// </summary>
    static void Near(Vector3 e, Vector3 a, float tol = 1e-3f) => Assert.True((e - a).magnitude < tol, e + " != " + a);

    [Fact]
    public void RotationMatrixTurnsTheBasemapAndItsReferencePointAlike()
    {
        // Z*Y*X (X first): of the six orders only this one gives these two images.
        float[,] q = composeMatrix(new Vector3(90, 90, 90), 4);
        // With 90° on each axis, up stays up and right turns to back.
        Near(Vector3.up, R(Vector3.up, q));
        Near(Vector3.back, R(Vector3.right, q));
        float[,] m = composeMatrix(new Vector3(30, 45, -60), 0);
        var basemap = new GameObject("basemap");
        for (int i = 0; i < 2; i++) // a second load must not stack on the first
        {
            // After each call the transform maps points exactly as the matrix does, so the
            // rotation is set rather than added.
            rotate3DObjectUsingRotationMatrix(basemap, m);
            foreach (var v in new[] { Vector3.right, Vector3.up, new Vector3(3, -2, 5) })
                Near(R(v, m), basemap.transform.TransformPoint(v));
        }
    }

    [Fact]
    public void FiveButtonsAreClonesOfThePrefabEachWithItsOwnChildren()
    {
        using var sim = new Sim();
        sim.Start();
        // The first two slots are blank and disabled. Retry, Continue and Quit are active.
        Assert.True(sim.UntilScreen("[buttons] () | () | Retry | Continue | Quit"), sim.Screen);
        var bar = GameObject.Find("FiveButtons").transform;
        var prefab = bar.GetComponent<FiveButtonsUIController>().buttonPrefab;
        Assert.Equal(5, bar.childCount);
        var labels = new[] { "", "", "Retry", "Continue", "Quit" };
        for (int i = 0; i < 5; i++)
        {
            var b = bar.GetChild(i);
            // label, disabled overlay (child 2), interactable, slid aside when disabled
            Assert.Equal((labels[i], i < 2, i >= 2, i < 2 ? 350f : 200f), (b.Find("Label").GetComponent<Text>().text,
                b.GetChild(2).gameObject.activeSelf, b.GetComponent<Button>().interactable, b.GetComponent<RectTransform>().anchoredPosition.x));
        }
        // The fifth button has an icon sprite.
        Assert.NotNull(bar.GetChild(4).Find("Icon").GetComponent<Image>().sprite);
        // Filling in the clone labels leaves the prefab's label empty.
        Assert.Equal("", prefab.transform.Find("Label").GetComponent<Text>().text);
    }

    [Fact]
    public void StatusWithoutFadeOutPutsTheBarAtRestAfterAnEarlierStatusSlidOut()
    {
        using var sim = new Sim();
        sim.Start();
        Assert.True(sim.UntilScreen(Sim.Offline), sim.Screen);
        var bar = GameObject.Find("StatusBar").GetComponent<StatusBarUIController>();
        var rect = bar.GetComponent<RectTransform>();
        // A short stay makes the first status slide out quickly.
        bar.stayVisibleSeconds = 0.1f;
        bar.StatusString = "first";
        Assert.True(sim.Until(() => rect.anchoredPosition.y >= 60, 5)); // slid out of view
        bar.setStatusStringWithoutFadeOut("second");
        // Until returning false means y stayed at 0 for the whole second.
        Assert.False(sim.Until(() => rect.anchoredPosition.y != 0, 1), rect.anchoredPosition.ToString()); // at rest, no slide out
    }

    [Fact]
    public void NestedWebCoroutinesRunInOrderAndReportErrors()
    {
        using var sim = new Sim();
        int port = Sim.FreePort();
        // Runs a cloud host on a free port, storing its data in the Sim's directory.
        using var cloud = new Host("cloud", "--port", port.ToString(), "--store", sim.Data);
        sim.Start();
        string log = "", url = "http://127.0.0.1:" + port + "/resources/pois/";
        // Each yield return of StartCoroutine waits for the inner coroutine to finish, so the
        // entries are logged in sequence.
        IEnumerator Chain(MonoBehaviour mb)
        {
            yield return mb.StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url + "sketch_1.png",
                s => log += "start,", p => log += p + ",", t => log += $"image {t.width}x{t.height},", e => log += "error " + e + ","));
            yield return mb.StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadBytes(url + "none.png",
                s => log += "start,", p => { }, b => log += "bytes,", e => log += "error " + e + ","));
            float t0 = Time.time;
            yield return new WaitForSeconds(0.3f);
            // Logs "waited" only if Time.time advanced by at least 0.3 s.
            log += Time.time - t0 >= 0.3f ? "waited" : "early";
        }
        Managers.webServiceManager.StartCoroutine(Chain(Managers.webServiceManager));
        // Either end word stops the wait, so the regex that follows shows the whole sequence.
        Assert.True(sim.Until(() => log.EndsWith("waited") || log.EndsWith("early"), 10), log);
        // sketch_1.png is a 16x16 PNG (its IHDR)
        Assert.Matches(@"^start,(\d+%,)*100%,image 16x16,start,error [^,]*404[^,]*,waited$", log);
    }

    [Fact]
    public void UtmOfKnownPointsAndSceneRoundTrip()
    {
        // Expected eastings/northings from the Krueger series, computed separately.
        foreach (var (lat, lon, zone, band, hemisphere, e, n) in new[] {
            (44.30, 9.21, 32, 'T', EMISPHERE.NORTH, 516751.50, 4905215.50), (-33.8688, 151.2093, 56, 'H', EMISPHERE.SOUTH, 334368.63, 6250948.35) })
        {
            // The expected values are compared to within 5 cm.
            var u = dd2utm(lat, lon);
            Assert.Equal((zone, band, hemisphere), (u.zone, u.letter, u.emisphere));
            Assert.Equal(e, u.eastDistance, 0.05);
            Assert.Equal(n, u.northDistance, 0.05);
        }

        // A reference point with a null GPS gives null.
        Assert.Null(unity2gps(Vector3.one, new WorldRef(null, Vector3.zero)));
        // The reference GPS position sits at Unity (5, 0, -3).
        var wr = new WorldRef(new GPS(44.30, 9.21, -2), new Vector3(5, 0, -3));
        var p = gps2unity(new GPS(44.301, 9.2125, -10), ref wr);
        // x gains the east offset and z the north offset. y is the altitude difference, -10 - (-2)
        // = -8.
        Near(new Vector3(5 + 199.135f, -8, -3 + 111.587f), p, 0.01f);
        var back = unity2gps(p, wr);
        // The round trip back to GPS holds to 1e-7 degrees.
        Assert.Equal(44.301, back.latitude, 1e-7);
        Assert.Equal(9.2125, back.longitude, 1e-7);
        Assert.Equal(-10, back.altitude, 1e-4);
    }

    [Fact]
    public void WorkerThreadEventReachesTheMainThreadAtTheNextFrameOnly()
    {
        using var sim = new Sim();
        sim.Start();
        var ev = Event.DIVER_POSITION_CHANGED;
        int main = Environment.CurrentManagedThreadId;
        string log = "";
        UnityAction listener = () => log += Environment.CurrentManagedThreadId == main ? "m" : "w";
        EventManager.StartListening(ev, listener);
        try
        {
            // The event is triggered on a worker thread and joined, so any delivery has to come
            // later.
            var worker = new Thread(() => EventManager.TriggerEvent(ev));
            worker.Start();
            worker.Join();
            // Nothing runs on the worker thread during the trigger.
            Assert.Equal("", log);
            EngineRuntime.Step();
            EngineRuntime.Step();
            // After two engine steps the listener has run once, on the main thread.
            Assert.Equal("m", log);
            EventManager.TriggerEvent(ev); // on the main thread: at once
            Assert.Equal("mm", log);
        }
        finally { EventManager.StopListening(ev, listener); }
        EventManager.TriggerEvent(ev);
        // After StopListening, triggering the event no longer reaches the listener.
        Assert.Equal("mm", log);
    }

    [Fact]
    public void LanguageSwitchIsSavedAndReadByTheNextRun()
    {
        int tcp = 0, changed = 0;
        // Captures the configured TCP port to compare with what is read back after a restart.
        using var sim = new Sim(s => tcp = s.computerBoardTcpPort);
        sim.Start();
        UnityAction listener = () => changed++;
        EventManager.StartListening(Event.IXVAVO_SETTINGS_CHANGED, listener);
        try { Managers.projectManager.switchLanguage(); }
        finally { EventManager.StopListening(Event.IXVAVO_SETTINGS_CHANGED, listener); }
        // A single language switch raises exactly one settings-changed event.
        Assert.Equal(1, changed);

        // Reset and Start make the next run read the settings from the file.
        EngineRuntime.Reset();
        sim.Start();
        var read = Managers.projectManager.ixvavoSettings;
        // The TCP port read back is also unchanged, so saving the language kept the other
        // settings.
        Assert.Equal((LanguageHelper.LANGUAGE.itIT, tcp), (read.currentLanguage, read.computerBoardTcpPort));
        Managers.projectManager.switchLanguage(); // [enGB, itIT] wraps round
        Assert.Equal(LanguageHelper.LANGUAGE.enGB, read.currentLanguage);

        File.Delete(IxvavoSettings.getSettingsFilePath()); // no file: the defaults, on 127.0.0.1
        EngineRuntime.Reset();
        sim.Start();
        var d = Managers.projectManager.ixvavoSettings;
        // The defaults are compared as one tuple, so a mismatch shows every field.
        Assert.Equal(("127.0.0.1:8080", "127.0.0.1", 5000, 5001, IxvavoSettings.COMPUTER_BOARD_TYPE.SEATRAC),
            (d.ixvavoCloudIp, d.computerBoardIp, d.computerBoardTcpPort, d.computerBoardUdpPort, d.computerBoardType));
    }

    [Fact]
    public void SeatracDiverPositionReachesTheBoardData()
    {
        int tcp = Sim.FreePort(), udp = Sim.FreePort();
        // Reference point (100, 7, 200). Its y is not added to the position.
        using var sim = new Sim(s => { s.computerBoardTcpPort = tcp; s.computerBoardUdpPort = udp; s.computerBoardReferencePoint = new Vector3(100, 7, 200); });
        // A seatrac host on the same free ports, sending every 0.2 s.
        using var board = new Host("board", "seatrac", "--tcp", tcp.ToString(), "--udp", udp.ToString(), "--interval", "0.2");
        sim.Start();
        var devices = Managers.deviceManager;
        // The board is started only after Start.
        devices.StartComputerBoard();
        Assert.True(sim.Until(devices.isComputerBoardConnected, 10), board.Output);
        board.Send("10 20 5");
        // north 10, east 20, depth 5 -> (east, -depth, north) plus the reference point's x and z
        Vector3 At() => devices.computerBoard.getComputerBoardData().unityPosition;
        // North 10, east 20, depth 5 gives (20, -5, 10), and adding x 100 and z 200 gives (120,
        // -5, 210).
        Assert.True(sim.Until(() => (At() - new Vector3(120, -5, 210)).magnitude < 1e-3f, 10), At() + "\n" + board.Output);
    }
}
