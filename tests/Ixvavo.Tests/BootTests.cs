/*
 * These tests boot the tablet against a cloud host process, which serves a per-test copy of the
 * sample data, and follow the site and plan menus into a loaded dive session. `Tablet` builds the
 * simulated tablet and its cloud; `PickFirstPlan` and `Booted` drive and detect a boot. The `mark`
 * values are screen lengths taken before an action, so that `Since` and `See` look only at text
 * written after that action. The cases cover an online boot and the files it caches, an offline
 * boot from the cache, plan re-download decided by last_update, and boot failures caused by a
 * missing file or a 404.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
    /// <summary>
    /// The menu left when a download fails: only Quit is offered.
    /// </summary>
    const string Waiting = "[buttons] () | () | () | () | Quit";

    // A tablet, and the cloud on its port serving a copy of its sample data (in the tablet's folder, so a test may change it).
    static Sim Tablet(out string data)
    {
        var sim = new Sim();
        // The sample data is copied from the test build output, so tests that delete or edit files
        // never touch the shared copy.
        string src = Path.Combine(AppContext.BaseDirectory, "data");
        data = Path.Combine(sim.Data, "cloud");
        foreach (var f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
        {
            // Keeping the relative path reproduces the source tree under the tablet's cloud
            // folder.
            string to = Path.Combine(data, Path.GetRelativePath(src, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        // The cloud's store folder sits inside the copied data, so it lives and dies with this
        // tablet.
        sim.Cloud = new Host("cloud", "--port", sim.CloudPort.ToString(), "--data", data, "--store", Path.Combine(data, "store"));
        return sim;
    }

    static string Since(Sim sim, int mark) => sim.Screen.Substring(mark);
    /// <summary>
    /// `See` fails the test if the text does not appear after the mark within `sim.Until`'s wait.
    /// </summary>
    static void See(Sim sim, int mark, string text) => Assert.True(sim.Until(() => Since(sim, mark).Contains(text)), sim.Screen);
    /// <summary>
    /// Builds a path under the tablet's ixvavo/data_cache folder from the given parts.
    /// </summary>
    static string Cache(Sim sim, params string[] parts) => Path.Combine(new[] { sim.Data, "ixvavo", "data_cache" }.Concat(parts).ToArray());
    /// <summary>
    /// A boot counts as done only when the maps have loaded and a dive session exists.
    /// </summary>
    static bool Booted(Sim sim, int mark) => sim.Until(() => Since(sim, mark).Contains("Loading Maps...OK!") && Managers.diveSessionManager.diveSession != null);

    // Boots (on from Start, or again) to the site list, then selects the first site and its first plan.
    static int PickFirstPlan(Sim sim, bool reload = false, Action beforeSelect = null)
    {
        // The mark is taken before any reload, so the returned value covers everything the boot
        // writes.
        int mark = sim.Screen.Length;
        if (reload) EngineRuntime.LoadScene();
        See(sim, mark, Sim.Sites);
        // Runs after the site list is shown but before any selection, so a test can change the
        // cloud data between listing and download.
        beforeSelect?.Invoke();
        sim.Press("return");
        // The first return selects the site and the second selects its first plan.
        sim.Press("return");
        return mark;
    }

    [Fact]
    public void OnlineBootListsSitesDownloadsThePlanPlacesMapsAndPinsAndCreatesTheSession()
    {
        using var sim = Tablet(out _);
        sim.Start();
        See(sim, 0, Sim.Sites);
        foreach (var t in new[] { "Cloud sync...", "Portofino, Italy, Punta del Faro", "Portofino, Italy, Christ of the Abyss", "Camogli, Italy, Punta Chiappa", "Text: Lighthouse wall, deep" })
            Assert.Contains(t, sim.Screen);
        int mark = sim.Screen.Length;
        // Moving to the second site shows its own plan, "Statue visit".
        sim.Press("down");                                        // the second site: its own plans
        See(sim, mark, "Text: Statue visit");
        sim.Press("up");
        sim.Press("return");                                      // Select the site, then Back
        See(sim, mark, Sim.Plans);
        mark = sim.Screen.Length;
        // Left is the fourth button, Back here, which leads from the plan list to the site list.
        sim.Press("left");
        See(sim, mark, Sim.Sites);
        sim.Press("return");
        sim.Press("return");
        Assert.True(Booted(sim, mark), sim.Screen);
        Assert.Contains("Downloading dive plan data...OK!", sim.Screen);

        // The model's transformation file is cached under its map id, 8.
        Assert.True(File.Exists(Cache(sim, "3DMaps", "8", "transformations", "transformations.json")));
        Assert.True(File.Exists(Cache(sim, "places", "1", "underwater_sites", "10", "images", "site_10.jpg")));
        // The site image is stored under its underwater site folder, not under the place folder.
        Assert.False(File.Exists(Cache(sim, "places", "1", "images", "site_10.jpg")));
        Assert.True(File.Exists(Cache(sim, "places", "1", "underwater_sites", "10", "dive_profiles", "100", "itinerary_pois", "1005", "sketch_note", "sketch_1.png")));

        var basemaps = GameObject.Find("Basemaps").transform;
        // This plan's first load creates two basemaps, and the first of them has mesh vertices.
        Assert.Equal(2, basemaps.childCount);
        Assert.True(basemaps.Find("basemap_0").GetComponentsInChildren<MeshFilter>().Sum(m => m.sharedMesh.vertexCount) > 0);
        Assert.Equal(44.3, Managers.environmentManager.worldUnityReferencePoint.world_reference_point.latitude, 6);
        Assert.Equal(6, GameObject.Find("POIs/Generics").transform.childCount);
        Assert.Equal(new Vector3(12, -12, 10), GameObject.Find("POIs/Generics/1002").transform.position);
        foreach (var pin in new[] { "Photos/1003", "TextualNotes/41", "SketchNotes/51" })
            Assert.NotNull(GameObject.Find("POIs/" + pin));

        string info = File.ReadAllText(Path.Combine(Managers.diveSessionManager.diveSession.absolute_basepath, "dive_general_info.txt"));
        Assert.Contains("[id_uwsite]:10\n[id_dive_profile]:100\n[project]:garbero", info);
        Assert.True(sim.UntilScreen("Computer Board [SEATRAC]"), sim.Screen);

        // Called again by hand after the boot finished.
        Managers.environmentManager.loadBasemapsInEnvironment();   // a second load goes through to the end
        // The second load adds its basemaps to the existing ones, giving four children, and it
        // reaches the BASEMAPS_LOADED status.
        Assert.True(sim.Until(() => basemaps.childCount == 4 && Managers.environmentManager.EnvironmentLoadingStatus == EnvironmentManager.ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADED), sim.Screen);
    }

    [Fact]
    public void OfflineBootRetriesThenContinuesFromTheCacheWithOnlyCachedPlans()
    {
        using var sim = Tablet(out _);
        sim.Start();
        Assert.True(Booted(sim, PickFirstPlan(sim)), sim.Screen);
        // With the cloud host gone, the next boot cannot reach the cloud.
        sim.Cloud.Dispose();

        int mark = sim.Screen.Length;
        // Reloading the scene restarts the boot from the beginning.
        EngineRuntime.LoadScene();
        See(sim, mark, Sim.Offline);
        mark = sim.Screen.Length;
        // Down is the third button, Retry, in the offline menu.
        sim.Press("down");                                        // Retry: checks again, still offline
        See(sim, mark, "Cannot connect to Ixvavo Cloud...");
        Assert.Contains("Checking connection to Ixvavo Cloud...", Since(sim, mark));
        See(sim, mark, Sim.Offline);
        mark = sim.Screen.Length;
        // Left is Continue, which lists only the cached sites and plans.
        sim.Press("left");                                        // Continue
        See(sim, mark, "Camogli, Italy, Punta Chiappa");
        See(sim, mark, "Text: Lighthouse reef tour");
        See(sim, mark, Sim.Sites);
        Assert.DoesNotContain("Lighthouse wall, deep", Since(sim, mark));   // listed online, never downloaded
        sim.Press("return");
        sim.Press("return");
        Assert.True(Booted(sim, mark), sim.Screen);
        Assert.Equal(6, GameObject.Find("POIs/Generics").transform.childCount);
        // Each of the two boots created its own session folder.
        Assert.Equal(2, Directory.GetDirectories(Cache(sim, "dive_sessions")).Length);
    }

    [Fact]
    public void ACachedPlanLoadsWithoutDownloadUntilItsLastUpdateChanges()
    {
        using var sim = Tablet(out var data);
        sim.Start();
        // Counts the dive-plan POST requests that the cloud host logged.
        int Downloads() => sim.Cloud.Output.Split("POST /divycloudws/public/api/diveprofile").Length - 1;
        Assert.True(Booted(sim, PickFirstPlan(sim)), sim.Screen);
        // The first boot downloads the plan once.
        Assert.Equal(1, Downloads());

        File.WriteAllText(Cache(sim, "3DMaps", "8", "3DModel", "README"), "");   // a file with no extension beside the model
        Assert.True(Booted(sim, PickFirstPlan(sim, true)), sim.Screen);   // same last_update: from the cache
        Assert.Equal(1, Downloads());

        string plan = Path.Combine(data, "dive_profiles", "100.json");
        // Changing last_update in the cloud's copy of plan 100 is what makes the next boot
        // download the plan again.
        File.WriteAllText(plan, File.ReadAllText(plan).Replace("2024-05-10T12:00:00", "2024-06-01T08:00:00"));
        Assert.True(Booted(sim, PickFirstPlan(sim, true)), sim.Screen);   // changed: downloaded again
        Assert.True(sim.Until(() => Downloads() == 2), sim.Cloud.Output);
        // The new download also rewrites the cached JSON of the plan.
        Assert.Contains("2024-06-01T08:00:00", File.ReadAllText(Path.Combine(sim.Data, "ixvavo", "json_cache", "json_dive_profiles", "100.json")));
    }

    [Fact]
    public void AMissingFileOrAnErrorReplyEndsInTheFailureTextAndTheWaitingMenu()
    {
        using var sim = Tablet(out var data);
        sim.Start();
        // The transformation file is removed from the cloud data before the plan is picked, so the
        // plan download fails partway.
        File.Delete(Path.Combine(data, "resources", "maps", "faro_bathymetry_transformations.json"));
        int mark = PickFirstPlan(sim);
        See(sim, mark, "Downloading dive plan data...error!!");
        Assert.Equal(Waiting, sim.Buttons);
        // After the failure the boot stops; map loading never starts.
        Assert.DoesNotContain("Loading Maps", Since(sim, mark));

        // The plan is listed, then the cloud answers 404 for it.
        mark = PickFirstPlan(sim, true, () => File.Delete(Path.Combine(data, "dive_profiles", "100.json")));
        See(sim, mark, "Downloading dive plan data...error!!");
        Assert.Contains("404", Since(sim, mark));
        Assert.Equal(Waiting, sim.Buttons);
        // No dive session is created when the plan request fails.
        Assert.Null(Managers.diveSessionManager.diveSession);
    }
}
