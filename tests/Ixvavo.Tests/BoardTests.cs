using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using BoardType = Ixvavo.Core.Helpers.IxvavoSettings.COMPUTER_BOARD_TYPE;

public sealed class BoardTests : IDisposable
{
    readonly int tcp = Sim.FreePort(), udp = Sim.FreePort();
    Sim sim;
    Host cloud, board;

    public void Dispose()
    {
        sim?.Dispose();
        board?.Dispose();
        cloud?.Dispose();
    }

    /// <summary>The cloud on a free port, the board settings, and the boot up to the board connection (first site, first plan).</summary>
    void Boot(BoardType type)
    {
        int cloudPort = Sim.FreePort();
        sim = new Sim(s => { s.ixvavoCloudIp = "127.0.0.1:" + cloudPort; s.computerBoardType = type; s.computerBoardTcpPort = tcp; s.computerBoardUdpPort = udp; });
        cloud = new Host("cloud", "--port", cloudPort.ToString(), "--store", Path.Combine(sim.Data, "store"));
        sim.Start();
        Assert.True(sim.UntilScreen("[buttons] Select | Scroll Up | Scroll Down | () | Quit"), sim.Screen);
        sim.Press("return");
        Assert.True(sim.UntilScreen("[buttons] Select | Scroll Up | Scroll Down | Back | Quit"), sim.Screen);
        sim.Press("return");
        Assert.True(sim.UntilScreen($"Computer Board [{type}] [127.0.0.1:{tcp}]", 40), sim.Screen);
    }

    void Board(BoardType type) => board = new Host("board", type.ToString().ToLowerInvariant(), "--tcp", tcp.ToString(), "--udp", udp.ToString());

    static Vector3 Diver => Managers.environmentManager.diver.transform.position;

    static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 0.1f;

    void StartNavigation()
    {
        Assert.True(sim.UntilScreen("Press the start button to begin the navigation."), sim.Screen);
        Assert.True(sim.UntilScreen("[buttons] () | () | () | Start | Quit"), sim.Screen);
        sim.Press("left");
        Assert.True(sim.UntilScreen("[buttons] View Mode | Add POI | Other | () | Quit"), sim.Screen);
    }

    [Theory]
    [InlineData(BoardType.SEATRAC)]
    [InlineData(BoardType.SEAMODEM)]
    [InlineData(BoardType.EVOLOGICS)]
    [InlineData(BoardType.WSENSE)]
    public void TypedTrackMovesTheDiverRouteAndNearestPoiAndFarPositionsRaiseTheAlert(BoardType type)
    {
        Board(type);
        Boot(type);
        Assert.True(sim.UntilScreen("Connected! |  | Press the start button"), sim.Screen);
        StartNavigation();
        sim.Press("down"); // Other
        Assert.True(sim.UntilScreen("[buttons] External Camera | Grid"), sim.Screen);
        sim.Press("down"); // the route line on
        Assert.True(Managers.environmentManager.IsDiverLineTrackingActive);
        sim.Press("right");

        // north 12.5, east -3.2, depth 8: unity x = east, y = -depth, z = north (the site's acoustic reference point is 0).
        board.Send("12.5 -3.2 8");
        Assert.True(sim.Until(() => Near(Diver, new Vector3(-3.2f, -8, 12.5f))), Diver + "\n" + sim.Screen);
        Assert.True(sim.UntilScreen("Widget(Clone)/Value: 8 mt"), sim.Screen);
        Assert.True(sim.UntilScreen("D=8.00"), sim.Screen);
        var route = GameObject.Find("RouteLine").GetComponent<LineRenderer>();
        Assert.True(sim.Until(() => Enumerable.Range(0, route.positionCount).Any(i => Near(route.GetPosition(i), Diver))), sim.Screen);
        Assert.Null(Managers.poiManager.ActualCloserPoi);

        // POI 1001 (the mooring buoy) lies at (0, -6, 0).
        board.Send("0 0 6");
        Assert.True(sim.Until(() => Managers.poiManager.ActualCloserPoi?.id == 1001), sim.Screen);

        // More than 1000 m from the site: the alert, and the diver stays where it was.
        board.Send("2000 0 5");
        Assert.True(sim.UntilScreen("AlertPanel/AlertText: Position data too far from the current Underwater Site"), sim.Screen);
        Assert.True(Near(Diver, new Vector3(0, -6, 0)), Diver.ToString());
        var alert = GameObject.Find("Canvas/AlertPanel/AlertText");
        board.Send("1 1 6");
        Assert.True(sim.Until(() => !alert.activeInHierarchy && Near(Diver, new Vector3(1, -6, 1))), sim.Screen);
    }

    [Fact]
    public void FailedConnectionOffersSkipRetryQuitAndSkipGoesOnWithoutBoard()
    {
        Boot(BoardType.SEATRAC);
        Assert.True(sim.UntilScreen("Connection failed!"), sim.Screen);
        Assert.True(sim.UntilScreen("[buttons] () | () | Skip | Retry | Quit"), sim.Screen);
        sim.Press("left"); // Retry, still no board
        Assert.True(sim.Until(() => sim.Screen.Split("[buttons] () | () | Skip | Retry | Quit").Length > 2), sim.Screen);
        sim.Press("down"); // Skip
        Assert.True(sim.UntilScreen("Connection skipped! |  | Press the start button to begin the navigation."), sim.Screen);
        StartNavigation();
    }

    [Fact]
    public void RetryConnectsOnceTheBoardRunsAndTheLogHoldsItsValues()
    {
        Boot(BoardType.SEAMODEM);
        Assert.True(sim.UntilScreen("[buttons] () | () | Skip | Retry | Quit"), sim.Screen);
        Board(BoardType.SEAMODEM);
        sim.Press("left"); // Retry
        StartNavigation();
        board.Send("12.5 -3.2 8");
        Assert.True(sim.Until(() => Near(Diver, new Vector3(-3.2f, -8, 12.5f))), sim.Screen);

        string log = Path.Combine(Managers.diveSessionManager.diveSession.absolute_basepath, "log");
        string[] csv = null;
        JObject json = null;
        // The last lines written after the position arrived (the ranges and battery come in the same datagram).
        Assert.True(sim.Until(() =>
        {
            csv = File.ReadAllLines(Path.Combine(log, "log.csv")).Last().Split(';');
            json = JObject.Parse(File.ReadAllLines(Path.Combine(log, "log.txt")).Last());
            return csv[4] == "-3.2" && (float)json["ComputerBoardData"]["unityPosition"]["x"] == -3.2f;
        }), sim.Screen);
        // x, y, z; beacon 1 (at the origin) 15.182 m away; quality; water temperature; battery.
        Assert.Equal(new[] { "SEAMODEM", "-3.2", "-8", "12.5", "1", "15.182", "HIGH", "19.2", "100" },
            new[] { csv[1], csv[4], csv[5], csv[6], csv[11], csv[12], csv[22], csv[23], csv[24] });
        var cb = json["ComputerBoardData"];
        Assert.Equal(new[] { -3.2f, -8f, 12.5f, 15.182f, 19.2f },
            new[] { (float)cb["unityPosition"]["x"], (float)cb["unityPosition"]["y"], (float)cb["unityPosition"]["z"], (float)json["Range_1"]["distance"], (float)cb["waterTemperature"] });
        Assert.Equal(new[] { "SEAMODEM", "HIGH", "100" }, new[] { (string)json["computerBoardType"], (string)cb["acousticSignalQuality"], (string)cb["batteryLevel"] });
    }

    [Fact]
    public void KeepAliveTurnsWsenseOnAgainOnceTheQuietBoardIsBack()
    {
        Board(BoardType.WSENSE);
        Boot(BoardType.WSENSE);
        StartNavigation();
        board.Send("0 0 6");
        Assert.True(sim.Until(() => Near(Diver, new Vector3(0, -6, 0))), sim.Screen);
        var wsense = Managers.deviceManager.computerBoard;

        board.Send("quiet");
        Assert.True(sim.Until(() => wsense.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.OFF, 15), sim.Screen);
        Assert.True(sim.Until(() => Near(Diver, Vector3.zero)), Diver.ToString());
        board.Send("back");
        Assert.True(sim.Until(() => wsense.computerBoardstatus == Ixvavo.Core.Enums.COMPUTERBOARD_STATUS.ON, 15), sim.Screen);
        Assert.True(sim.Until(() => Near(Diver, new Vector3(0, -6, 0))), Diver + "\n" + board.Output);
    }
}
