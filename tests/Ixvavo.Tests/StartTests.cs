/*
 * Boots with nothing answering at the cloud port, so the program stops at its offline prompt; from
 * there, right then return requests quit, and right then up starts another connection check.
 */
using System;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootWithoutCloudOffersRetryContinueQuitAndQuitEndsTheProgram()
    {
        using var sim = new Sim();
        sim.Start();
        Assert.True(sim.UntilScreen("Cannot connect to Ixvavo Cloud..."), sim.Screen);
        Assert.Contains("Checking connection to Ixvavo Cloud...", sim.Screen);
        Assert.True(sim.UntilScreen("[buttons] () | () | Retry | Continue | Quit"), sim.Screen);
        sim.Press("right");
        // Right alone must not quit; only the return that follows does.
        Assert.False(EngineRuntime.QuitRequested);
        sim.Press("return");
        Assert.True(EngineRuntime.QuitRequested);
    }

    [Fact]
    public void RestartRebuildsTheSceneAndBootsAgain()
    {
        using var sim = new Sim();
        sim.Start();
        Assert.True(sim.UntilScreen("Cannot connect to Ixvavo Cloud..."), sim.Screen);
        // Split gives one more part than there are matches, so a larger count later means a new
        // connection check.
        int before = sim.Screen.Split("Checking connection to Ixvavo Cloud...").Length;
        sim.Press("right");
        Assert.True(sim.UntilScreen("Restart"), sim.Screen);
        sim.Press("up");
        Assert.True(sim.Until(() => sim.Screen.Split("Checking connection to Ixvavo Cloud...").Length > before), sim.Screen);
        Assert.False(EngineRuntime.QuitRequested);
    }
}
