// The tests' helpers: the scene that player builds, stepped frame by frame, with its screen captured,
// and the host stand-ins (cloud, board, camera) started on free loopback ports.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixvavo.Core.Helpers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Sim : IDisposable
{
    public readonly string Data = Path.Combine(Path.GetTempPath(), "ixvavo-test-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter screen = new StringWriter();

    /// <summary>A new tablet: an empty data folder whose settings file <paramref name="settings"/> may fill.</summary>
    public Sim(Action<IxvavoSettings> settings = null)
    {
        EngineRuntime.Reset();
        Directory.CreateDirectory(Data);
        Application.persistentDataPath = Data;
        var s = new IxvavoSettings();
        s.ixvavoCloudIp = "127.0.0.1:" + FreePort(); // nothing answers there unless the test says so
        s.computerBoardTcpPort = FreePort();
        settings?.Invoke(s);
        s.saveSettings();
    }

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

    /// <summary>One key or command as a player line (return, up, down, left, right, a character, tap PATH).</summary>
    public void Press(string command)
    {
        EngineRuntime.Enqueue(command);
        EngineRuntime.Step();
        EngineRuntime.Step();
    }

    public void Dispose()
    {
        EngineRuntime.Reset();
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
