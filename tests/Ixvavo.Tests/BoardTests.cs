/*
 * These tests drive the booted tablet scene against a local cloud and a computer board for each
 * board type, and check what board data does to the scene. Each test boots through `Boot`, which
 * ends once the board connection screen shows, and then enters the navigation menu through
 * `StartNavigation`. From there a test sends position lines to the board, or closes and restarts
 * it, and polls the diver, the points of interest, the logs or the board status. One test writes
 * to the board's TCP port by hand to check how messages are split at newlines. Two tests run
 * without the scene: one for the clock timer and one for NMEA parsing. The culture fields let the
 * tests make the board threads start in a decimal-comma locale, and `Dispose` restores the culture
 * afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ixvavo.Core.Controllers.Standard;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using BoardType = Ixvavo.Core.Helpers.IxvavoSettings.COMPUTER_BOARD_TYPE;

/// <summary>
/// Disposed after each test, so the scene and any culture change made by the test do not reach the
/// next test.
/// </summary>
public sealed class BoardTests : IDisposable
{
    /// <summary>
    /// Created per test, by `Boot` or directly; `Dispose` tolerates a test that failed before
    /// assigning it.
    /// </summary>
    Sim sim;

    /// <summary>
    /// The it-IT culture writes decimals with a comma, so any parse or format that follows the
    /// current culture would read "12.5" differently than one that uses a fixed culture.
    /// </summary>
    static readonly CultureInfo Comma = new CultureInfo("it-IT");
    /// <summary>
    /// Captured at construction so that `Dispose` can put back the culture the test thread had
    /// before the test changed it.
    /// </summary>
    readonly CultureInfo culture = CultureInfo.CurrentCulture;

    public void Dispose()
    {
        sim?.Dispose();
        // Clearing the default means threads created later start in the system culture again.
        CultureInfo.DefaultThreadCurrentCulture = null;
        CultureInfo.CurrentCulture = culture;
    }

    /// <summary>The cloud, the board type (and its board stand-in if board), and the boot up to the board connection (first site, first plan).
    /// The board's threads start in a decimal-comma locale; the main thread keeps the invariant culture ProjectManager gives it.</summary>
    void Boot(BoardType type, bool board = true)
    {
        sim = new Sim(s => s.computerBoardType = type).WithCloud();
        if (board) sim.WithBoard();
        sim.Boot();
        // The main thread's culture is saved here and put back below, so only threads started
        // during the board connection get the comma locale.
        var main = CultureInfo.CurrentCulture;
        // Setting both the thread default and the current culture makes every thread started while
        // the board connects, as well as this thread, run in the comma locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = Comma;
        sim.Press("return");
        // The wait here is 40 seconds, longer than usual, because this screen appears only after
        // the whole boot and the first connection attempt.
        Assert.True(sim.UntilScreen($"Computer Board [{type}] [127.0.0.1:{sim.Settings.computerBoardTcpPort}]", 40), sim.Screen);
        // The comma locale is reset once the connection screen shows; later threads and the main
        // thread go back to their former cultures.
        CultureInfo.DefaultThreadCurrentCulture = null;
        CultureInfo.CurrentCulture = main;
    }

    /// <summary>
    /// Read anew on each access, so polling lambdas see the diver's current position.
    /// </summary>
    static Vector3 Diver => Managers.environmentManager.diver.transform.position;

    void StartNavigation()
    {
        Assert.True(sim.UntilScreen("Press the start button to begin the navigation."), sim.Screen);
        Assert.True(sim.UntilScreen("[buttons] () | () | () | Start | Quit"), sim.Screen);
        // The keys pick the menu buttons by position: return, up, down, left and right select the
        // first to the fifth button, so here left is Start.
        sim.Press("left");
        Assert.True(sim.UntilScreen(Sim.Menu), sim.Screen);
    }

    [Theory]
    [InlineData(BoardType.SEATRAC)]
    [InlineData(BoardType.SEAMODEM)]
    [InlineData(BoardType.EVOLOGICS)]
    [InlineData(BoardType.WSENSE)]
    public void TypedTrackMovesTheDiverRouteAndNearestPoiAndFarPositionsRaiseTheAlert(BoardType type)
    {
        Boot(type);
        Assert.True(sim.UntilScreen("Connected! |  | Press the start button"), sim.Screen);
        StartNavigation();
        sim.Press("down"); // Other
        Assert.True(sim.UntilScreen("[buttons] External Camera | Grid"), sim.Screen);
        sim.Press("down"); // the route line on
        // Pressing down in the Other menu picks its third button, which switches the route line
        // on; the flag is set at once, with no wait.
        Assert.True(Managers.environmentManager.IsDiverLineTrackingActive);
        sim.Press("right");

        // north 12.5, east -3.2, depth 8: unity x = east, y = -depth, z = north (the site's acoustic reference point is 0).
        sim.Board.Send("12.5 -3.2 8");
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(-3.2f, -8, 12.5f))), Diver + "\n" + sim.Screen);
        // The depth appears in the widget as "8 mt" and in the status text as "D=8.00". The status
        // text uses a dot even though the board threads started in the comma locale.
        Assert.True(sim.UntilScreen("Widget(Clone)/Value: 8 mt"), sim.Screen);
        Assert.True(sim.UntilScreen("D=8.00"), sim.Screen);
        var route = GameObject.Find("RouteLine").GetComponent<LineRenderer>();
        // Polls until some vertex of the route line lies at the diver's new position.
        Assert.True(sim.Until(() => Enumerable.Range(0, route.positionCount).Any(i => Sim.Near(route.GetPosition(i), Diver))), sim.Screen);
        // At this first position no point of interest counts as nearest yet.
        Assert.Null(Managers.poiManager.ActualCloserPoi);

        // POI 1001 (the mooring buoy) lies at (0, -6, 0).
        sim.Board.Send("0 0 6");
        // The diver is sent exactly onto POI 1001, which then becomes the nearest point of
        // interest.
        Assert.True(sim.Until(() => Managers.poiManager.ActualCloserPoi?.id == 1001), sim.Screen);

        // More than 1000 m from the site: the alert, and the diver stays where it was.
        sim.Board.Send("2000 0 5");
        Assert.True(sim.UntilScreen("AlertPanel/AlertText: Position data too far from the current Underwater Site"), sim.Screen);
        // The far message is rejected, so the diver keeps the (0, -6, 0) set by the previous
        // message.
        Assert.True(Sim.Near(Diver, new Vector3(0, -6, 0)), Diver.ToString());
        var alert = GameObject.Find("Canvas/AlertPanel/AlertText");
        sim.Board.Send("1 1 6");
        // The next position within range both hides the alert and moves the diver: "1 1 6" maps to
        // (1, -6, 1).
        Assert.True(sim.Until(() => !alert.activeInHierarchy && Sim.Near(Diver, new Vector3(1, -6, 1))), sim.Screen);
    }

    [Fact]
    public void FailedConnectionOffersSkipRetryQuitAndSkipGoesOnWithoutBoardUntilConnectBoard()
    {
        Boot(BoardType.SEATRAC, false);
        Assert.True(sim.UntilScreen("Connection failed!"), sim.Screen);
        Assert.True(sim.UntilScreen("[buttons] () | () | Skip | Retry | Quit"), sim.Screen);
        sim.Press("left"); // Retry, still no board
        // Splitting on the button line gives more than two parts only if that line is on the
        // screen at least twice, which means the failure menu came back after Retry.
        Assert.True(sim.Until(() => sim.Screen.Split("[buttons] () | () | Skip | Retry | Quit").Length > 2), sim.Screen);
        sim.Press("down"); // Skip
        Assert.True(sim.UntilScreen("Connection skipped! |  | Press the start button to begin the navigation."), sim.Screen);
        StartNavigation();

        // The board comes up later: Other, Connect Board, then the start menu again.
        sim.WithBoard();
        // `sim.Keys` pairs a key with the screen text expected after it. Once a board runs, the
        // Other menu offers Connect Board as its fourth button.
        sim.Keys("down", "[buttons] External Camera | Grid OFF | Path OFF | Connect Board | Back");
        sim.Press("left");
        // After connecting, the start menu is shown again, as it was during boot.
        Assert.True(sim.Until(() => sim.Buttons == "[buttons] () | () | () | Start | Quit"), sim.Screen);
        sim.Keys("left", Sim.Menu);
        sim.Board.Send("12.5 -3.2 8");
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(-3.2f, -8, 12.5f))), Diver + "\n" + sim.Screen);
    }

    [Fact]
    public void RetryConnectsOnceTheBoardRunsAndTheLogHoldsItsValues()
    {
        Boot(BoardType.SEAMODEM, false);
        Assert.True(sim.UntilScreen("[buttons] () | () | Skip | Retry | Quit"), sim.Screen);
        sim.WithBoard();
        sim.Press("left"); // Retry
        StartNavigation();
        sim.Board.Send("12.5 -3.2 8");
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(-3.2f, -8, 12.5f))), sim.Screen);

        // The session's `log` folder holds both the CSV log and the JSON-lines log.
        string log = Path.Combine(Managers.diveSessionManager.diveSession.absolute_basepath, "log");
        string[] csv = null;
        JObject json = null;
        // The last lines written after the position arrived (the ranges and battery come in the same datagram).
        Assert.True(sim.Until(() =>
        {
            // Both files are read in full on every poll; only the last line of each is kept, split
            // on semicolons or parsed as JSON.
            csv = File.ReadAllLines(Path.Combine(log, "log.csv")).Last().Split(';');
            json = JObject.Parse(File.ReadAllLines(Path.Combine(log, "log.txt")).Last());
            // Polling stops once both last lines carry the sent east value, so the position has
            // been logged in both formats.
            return csv[4] == "-3.2" && (float)json["ComputerBoardData"]["unityPosition"]["x"] == -3.2f;
        }), sim.Screen);
        // x, y, z; beacon 1 (at the origin) 15.182 m away; quality; water temperature; battery.
        Assert.Equal(new[] { "SEAMODEM", "-3.2", "-8", "12.5", "1", "15.182", "HIGH", "19.2", "100" },
            new[] { csv[1], csv[4], csv[5], csv[6], csv[11], csv[12], csv[22], csv[23], csv[24] });
        // 15.182 is the distance from (-3.2, -8, 12.5) to the origin: sqrt(3.2² + 8² + 12.5²) =
        // sqrt(230.49) ≈ 15.182. The JSON log stores it as a number under Range_1, while the board
        // type, the signal quality and the battery level are strings.
        var cb = json["ComputerBoardData"];
        Assert.Equal(new[] { -3.2f, -8f, 12.5f, 15.182f, 19.2f },
            new[] { (float)cb["unityPosition"]["x"], (float)cb["unityPosition"]["y"], (float)cb["unityPosition"]["z"], (float)json["Range_1"]["distance"], (float)cb["waterTemperature"] });
        Assert.Equal(new[] { "SEAMODEM", "HIGH", "100" }, new[] { (string)json["computerBoardType"], (string)cb["acousticSignalQuality"], (string)cb["batteryLevel"] });
    }

    [Fact]
    public void KeepAliveTurnsWsenseOnAgainOnceTheQuietBoardIsBack()
    {
        Boot(BoardType.WSENSE);
        StartNavigation();
        sim.Board.Send("0 0 6");
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(0, -6, 0))), sim.Screen);
        // The controller instance is kept so that its status can be polled while the board is
        // quiet and after it is back.
        var wsense = Managers.deviceManager.computerBoard;

        sim.Board.Send("quiet");
        // The wait is 15 seconds, because the OFF status comes only after the board has stayed
        // silent for a while.
        Assert.True(sim.Until(() => wsense.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.OFF, 15), sim.Screen);
        // While the board is OFF, the diver is back at the origin.
        Assert.True(sim.Until(() => Sim.Near(Diver, Vector3.zero)), Diver.ToString());
        sim.Board.Send("back");
        Assert.True(sim.Until(() => wsense.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.ON, 15), sim.Screen);
        // The test sends no new position, yet the diver returns to (0, -6, 0) once the status is
        // ON; on failure the board's output is shown.
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(0, -6, 0))), Diver + "\n" + sim.Board.Output);
    }

    [Theory]
    [InlineData(BoardType.SEATRAC)]
    [InlineData(BoardType.SEAMODEM)]
    [InlineData(BoardType.WSENSE)]
    public void BoardThatClosesItsConnectionTurnsOffAndOnAgainOnceItRunsAgain(BoardType type)
    {
        Boot(type);
        StartNavigation();
        var board = Managers.deviceManager.computerBoard;
        // Only the board side closes; the tablet must notice the closed connection on its own.
        sim.Board.Dispose(); // the board goes away: its connection closes
        Assert.True(sim.Until(() => board.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.OFF, 15), sim.Screen);
        // A new board on the same port; status ON must come back without any key press.
        sim.WithBoard();
        Assert.True(sim.Until(() => board.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.ON, 15), sim.Screen);
        sim.Board.Send("12.5 -3.2 8");
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(-3.2f, -8, 12.5f))), Diver + "\n" + sim.Screen);
    }

    [Fact]
    public void SeatracMessagesAreCutAtTheirNewlinesWhateverTheReads()
    {
        sim = new Sim(s => s.computerBoardType = BoardType.SEATRAC).WithCloud();
        // Nothing answers on the board port except this listener, so the tablet connects to it and
        // the test writes the board's bytes itself.
        var listener = new TcpListener(IPAddress.Loopback, sim.Settings.computerBoardTcpPort); // the board, written to by hand
        listener.Start();
        // The listener is started before boot so the tablet's first connection attempt succeeds
        // and the start button appears.
        sim.Boot().Press("return");
        StartNavigation();
        // Blocks until the tablet has connected. The listener is stopped right after, which ends
        // further accepts but leaves the accepted connection open.
        using var board = listener.AcceptTcpClient();
        listener.Stop();
        void Write(string text) => board.GetStream().Write(Encoding.ASCII.GetBytes(text));

        Write("ned:1#2#3\nned:4#5#6\n"); // two messages in one write
        // Only the last of the two messages is checked: north 4, east 5, depth 6 map to (5, -6,
        // 4).
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(5, -6, 4))), Diver.ToString());
        Write("ned:7#8"); // one message in two writes
        // The pause makes the two halves likely to arrive in separate reads, so the reader must
        // keep the partial text until the newline.
        Thread.Sleep(300);
        Write("#9\n");
        // The joined message north 7, east 8, depth 9 maps to (8, -9, 7).
        Assert.True(sim.Until(() => Sim.Near(Diver, new Vector3(8, -9, 7))), Diver.ToString());
    }

    [Fact]
    public void RangesPanelRebuildsItsRowsOnceASecondWhateverTheStatusEvents()
    {
        Boot(BoardType.SEAMODEM);
        StartNavigation();
        sim.Board.Send("12.5 -3.2 8");
        var rows = GameObject.Find("Canvas/RangesPanel/Rows").transform;
        // Once the position arrives, the ranges panel holds four rows.
        Assert.True(sim.Until(() => rows.childCount == 4), sim.Screen);
        for (int i = 0; i < 3; i++) // the status event again, a quarter second apart
        {
            EventManager.TriggerEvent(Event.COMPUTER_BOARD_CONNECTION_STATUS_CHANGED);
            // `sim.Until` with an always-false predicate just runs the scene for the given number
            // of seconds.
            sim.Until(() => false, 0.25);
        }
        int rebuilds = 0;
        var row = rows.GetChild(0);
        // A rebuild is counted whenever the first row object differs from the one last seen, over
        // 2.5 seconds of running.
        sim.Until(() => { if (rows.GetChild(0) != row) { rebuilds++; row = rows.GetChild(0); } return false; }, 2.5);
        // At one rebuild a second, 2.5 seconds allow one to three rebuilds, and the row count must
        // stay at four.
        Assert.InRange(rebuilds, 1, 3);
        Assert.Equal(4, rows.childCount);
    }

    [Fact]
    public void ClockRestartedWithinASecondCountsOnceASecond()
    {
        var clock = new ClockTimerController();
        clock.startTimer();
        Thread.Sleep(200);
        clock.stopTimer();
        // The restart comes 200 ms after the stop, while the first counting thread is still inside
        // its one-second sleep.
        clock.startTimer(); // the first thread still asleep
        Thread.Sleep(2500);
        // If the old thread also counted, the total would reach about five in 2.5 seconds instead
        // of two or three.
        Assert.InRange(clock.getTotalSeconds(), 2, 3);
        clock.stopTimer();
    }

    [Fact]
    public void NmeaReadsItsDotDecimalsInADecimalCommaLocale()
    {
        CultureInfo.CurrentCulture = Comma;
        // NMEA gives degrees and minutes: 4530.5 is 45° 30.5′ = 45 + 30.5/60 ≈ 45.50833, 00912.6
        // is 9 + 12.6/60 = 9.21, and the altitude is 545.4.
        var gps = NMEAHelper.getGPSFrom_GPGGA("$GPGGA,123519,4530.5,N,00912.6,E,1,08,0.9,545.4,M,46.9,M,,*47", NMEAHelper.NMEA_GPGGA_FORMATS.GPGGA_FORMAT1);
        Assert.Equal(new[] { 45.50833, 9.21, 545.4 }, new[] { Math.Round(gps.latitude, 5), Math.Round(gps.longitude, 5), Math.Round(gps.altitude, 1) });
    }
}
