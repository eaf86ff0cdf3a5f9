// The tests' helpers: the scene that player builds, stepped frame by frame, with its screen captured,
// the host stand-ins (cloud, board, camera) started on free loopback ports, and the boot to the plan list.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixvavo.Core.Helpers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Sim : IDisposable
{
    public const string Sites = "[buttons] Select | Scroll Up | Scroll Down | () | Quit", Plans = "[buttons] Select | Scroll Up | Scroll Down | Back | Quit",
        Offline = "[buttons] () | () | Retry | Continue | Quit", Menu = "[buttons] View Mode | Add POI | Other | () | Quit";
    public readonly string Data = Path.Combine(Path.GetTempPath(), "ixvavo-test-" + Guid.NewGuid().ToString("N"));
    public readonly int CloudPort = FreePort();
    public readonly IxvavoSettings Settings = new IxvavoSettings();
    public Host Cloud, Board; // disposed with the sim
    readonly StringWriter screen = new StringWriter();

    /// <summary>A new tablet: an empty data folder whose settings file <paramref name="settings"/> may fill.</summary>
    public Sim(Action<IxvavoSettings> settings = null)
    {
        EngineRuntime.Reset();
        Directory.CreateDirectory(Data);
        Application.persistentDataPath = Data;
        Settings.ixvavoCloudIp = "127.0.0.1:" + CloudPort; // nothing answers there unless WithCloud
        Settings.computerBoardTcpPort = FreePort();
        Settings.computerBoardUdpPort = FreePort();
        settings?.Invoke(Settings);
        Settings.saveSettings();
    }

    /// <summary>The cloud stand-in on CloudPort, storing uploads in Data/store.</summary>
    public Sim WithCloud()
    {
        Cloud = new Host("cloud", "--port", CloudPort.ToString(), "--store", Path.Combine(Data, "store"));
        return this;
    }

    /// <summary>The board stand-in of the settings' type on their ports.</summary>
    public Sim WithBoard()
    {
        var s = Settings;
        Board = new Host("board", s.computerBoardType.ToString(), "--tcp", s.computerBoardTcpPort.ToString(), "--udp", s.computerBoardUdpPort.ToString());
        return this;
    }

    /// <summary>Start, then the first site: on to its plan list (return there goes on to the board connection).</summary>
    public Sim Boot(ProjectManager.PROJECT_TYPES project = ProjectManager.PROJECT_TYPES.GARBERO)
    {
        Start(project);
        Keys(null, Sites);
        Keys("return", Plans);
        return this;
    }

    /// <summary>The last [buttons] line.</summary>
    public string Buttons => Screen.Split('\n').LastOrDefault(l => l.StartsWith("[buttons]"))?.TrimEnd() ?? "";

    /// <summary>Presses key (none if null), then waits until the last [buttons] line holds buttons.</summary>
    public void Keys(string key, string buttons)
    {
        if (key != null) Press(key);
        Assert.True(Until(() => Buttons.Contains(buttons), 40), buttons + "\n" + Screen);
    }

    public static bool Near(Vector3 a, Vector3 b, float within = 0.1f) => (a - b).magnitude < within;

    /// <summary>Builds the scene as player does, for the edition given.</summary>
    public Sim Start(ProjectManager.PROJECT_TYPES project = ProjectManager.PROJECT_TYPES.GARBERO)
    {
        Scene.Project = project;
        EngineRuntime.Screen = screen;
        EngineRuntime.BuildScene = Scene.Build;
        EngineRuntime.LoadScene();
        return this;
    }

    public string Screen => screen.ToString();

    /// <summary>Steps frames until the condition holds; false after the time-out.</summary>
    public bool Until(Func<bool> condition, double seconds = 20)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            EngineRuntime.Step();
            Thread.Sleep(10);
        }
        return true;
    }

    public bool UntilScreen(string text, double seconds = 20) => Until(() => Screen.Contains(text), seconds);

    /// <summary>Keys or commands as player lines (return, up, down, left, right, a character, tap PATH), two frames each.</summary>
    public void Press(params string[] commands)
    {
        foreach (var c in commands)
        {
            EngineRuntime.Enqueue(c);
            EngineRuntime.Step();
            EngineRuntime.Step();
        }
    }

    public void Dispose()
    {
        EngineRuntime.Reset();
        Board?.Dispose();
        Cloud?.Dispose();
        try { Directory.Delete(Data, true); } catch (Exception) { }
    }

    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }
}

/// <summary>A host stand-in of stubs/Hosts run as its own process, as README starts it.</summary>
public sealed class Host : IDisposable
{
    readonly Process process;
    readonly StringWriter output = new StringWriter();

    public Host(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Hosts.dll"));
        foreach (var a in args) info.ArgumentList.Add(a);
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.WriteLine(e.Data); };
        process.ErrorDataReceived += (s, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        var end = DateTime.Now.AddSeconds(15);
        while (Output.Length == 0 && DateTime.Now < end) Thread.Sleep(20);
    }

    public string Output { get { lock (output) return output.ToString(); } }

    /// <summary>A line on the host's stdin (a board's `north east depth`).</summary>
    public void Send(string line) { process.StandardInput.WriteLine(line); process.StandardInput.Flush(); }

    public void Dispose()
    {
        try { process.Kill(true); process.WaitForExit(5000); } catch (Exception) { }
        process.Dispose();
    }
}
