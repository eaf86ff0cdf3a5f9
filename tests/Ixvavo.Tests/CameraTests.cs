// The external Sony camera through the scene: live view (also one that stalls or ends), interval recording,
// a camera that does not answer, and the gallery, against the camera stand-in.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// These tests open the external camera panel through the scene and check the calls and log lines
/// of a camera host process started per test.
/// </summary>
public class CameraTests
{
    /// <summary>
    /// Scene paths to the camera panel and its gallery, used with `GameObject.Find` and tap keys.
    /// </summary>
    const string Panel = "Canvas/Panels/ExternalCameraPanel", Gallery = Panel + "/Gallery";
    /// <summary>
    /// The panel's buttons while neither live view nor recording runs.
    /// </summary>
    const string Idle = "[buttons] Start Liveview | Start recording | () | () | Back";

    /// <summary>
    /// Counts the occurrences of `part` in `text`. Tests compare the count with 2 to see that a
    /// screen line or a camera log line appeared a second time.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;

    static Image Img(string path) => GameObject.Find(path).GetComponent<Image>();

    // The tablet's log (stderr) while a test runs.
    sealed class Log : IDisposable
    {
        /// <summary>
        /// `old` keeps the previous error writer so that `Dispose` can restore it; `sync` is the
        /// thread-safe wrapper that the tablet writes to.
        /// </summary>
        readonly TextWriter old = Console.Error, sync;
        readonly StringWriter text = new StringWriter();
        public Log() { sync = TextWriter.Synchronized(text); Console.SetError(sync); }
        /// <summary>
        /// The wrapper from `TextWriter.Synchronized` locks on itself while writing, so locking it
        /// here reads the text without racing the tablet's other threads.
        /// </summary>
        public override string ToString() { lock (sync) return text.ToString(); }
        public void Dispose() => Console.SetError(old);
    }

    // A tablet whose cloud stand-in runs and whose camera is at cameraPort; booted with the board
    // skipped, then Other, External Camera.
    static Sim Open(int cameraPort)
    {
        // The camera URL points at a loopback port; a test may start the camera host before
        // opening the panel or, in one test, after.
        var sim = new Sim(s => s.externalCameraUrl = $"http://127.0.0.1:{cameraPort}/sony/").WithCloud().Boot();
        // Return tries the board, which is not running, so the failure menu appears, and down then
        // picks Skip.
        sim.Keys("return", "[buttons] () | () | Skip | Retry | Quit");
        // Left starts the navigation, and down opens Other, whose first button is External Camera.
        sim.Keys("down", "[buttons] () | () | () | Start | Quit");
        sim.Keys("left", Sim.Menu);
        sim.Keys("down", "[buttons] External Camera");
        sim.Keys("return", Idle);
        return sim;
    }

    [Fact]
    public void LiveViewShowsFramesInThePanelAndStopAndBackEndIt()
    {
        int port = Sim.FreePort();
        using var camera = new Host("camera", "--port", port.ToString(), "--odd");
        using var sim = Open(port);
        var image = Img(Panel + "/LiveView");
        sim.Press("return");
        Assert.True(sim.UntilScreen("[buttons] Stop Liveview | Start recording"), sim.Screen);
        // Polls until a frame at least 160 pixels wide is shown; on failure the camera's output is
        // reported.
        Assert.True(sim.Until(() => image.sprite != null && image.sprite.texture.width >= 160), camera.Output);
        var first = image.sprite;
        // A later frame must replace the first one within 5 seconds.
        Assert.True(sim.Until(() => image.sprite != first, 5), "frames stop after the first");
        // Unity compares a destroyed object as equal to null, so this checks that the replaced
        // sprite was destroyed.
        Assert.True(first == null, "the first frame's sprite is not destroyed");

        sim.Press("return");
        // The idle button line shows a second time once live view has stopped.
        Assert.True(sim.Until(() => Count(sim.Screen, Idle) == 2), sim.Screen);
        Assert.True(sim.Until(() => camera.Output.Contains("live view ended"), 10), camera.Output);
        var last = image.sprite;
        sim.Until(() => false, 0.5);
        // No frame arrives in the half second after the stream ended.
        Assert.Same(last, image.sprite);

        // Back while the live view runs quits the panel and stops the stream.
        sim.Press("return");
        Assert.True(sim.Until(() => Count(sim.Screen, "[buttons] Stop Liveview") == 2), sim.Screen);
        // Right is Back, pressed while live view runs.
        sim.Press("right");
        Assert.True(sim.Until(() => Count(sim.Screen, "[buttons] External Camera") == 2), sim.Screen);
        Assert.Null(GameObject.Find(Panel));
        Assert.True(sim.Until(() => Count(camera.Output, "live view ended") == 2, 10), camera.Output);
        // Each of the two live views ended with its own stopLiveview call.
        Assert.Equal(2, Count(camera.Output, "camera.stopLiveview"));
    }

    [Fact]
    public void TheGameRunsOnWhileTheLiveViewStallsAndTheStreamEndsWhenTheCameraGoesOff()
    {
        int port = Sim.FreePort();
        using var log = new Log();
        using var camera = new Host("camera", "--port", port.ToString(), "--stall", "3");
        using var sim = Open(port);
        var image = Img(Panel + "/LiveView");
        sim.Press("return");
        // The longest frame from the start of the live view until its stall is over.
        DateTime last = DateTime.Now;
        double longest = 0;
        bool Stalled() { longest = Math.Max(longest, (DateTime.Now - last).TotalSeconds); last = DateTime.Now; return camera.Output.Contains("live view stalls"); }
        Assert.True(sim.Until(Stalled), camera.Output);
        // The camera's stall message stays in its output, so this runs the full 3 seconds while
        // gaps are still being measured.
        sim.Until(() => !Stalled(), 3);
        // If the scene had blocked while waiting for a frame, a gap would reach the stall length.
        Assert.True(longest < 1.5, "a frame took " + longest + " s");
        var stalled = image.sprite;
        // Frames resume once the stall ends.
        Assert.True(sim.Until(() => image.sprite != stalled, 5), "no frame after the stall");

        camera.Dispose();
        sim.Until(() => false, 1);
        // Stopping the camera mid-stream must leave no WebStream text in the tablet's error log.
        Assert.DoesNotContain("WebStream", log.ToString());
    }

    [Fact]
    public void RecordingSetsIntervalStillModeAndTwoSecondsThenStartsAndStops()
    {
        int port = Sim.FreePort();
        using var camera = new Host("camera", "--port", port.ToString(), "--zero");
        using var sim = Open(port);
        // Up is the second button, Start recording.
        sim.Press("up");
        Assert.True(sim.UntilScreen("[buttons] Start Liveview | Stop recording"), sim.Screen);
        string log = camera.Output;
        int mode = log.IndexOf("camera.setShootMode [\"intervalstill\"] -> {\"id\":1,\"result\":[0]}");
        int interval = log.IndexOf("camera.setIntervalTime [{\"intervalTimeSec\":\"2\"}] -> {\"id\":1,\"result\":[0]}");
        int start = log.IndexOf("camera.startIntervalStillRec [] -> {\"id\":1,\"result\":[0]}");
        // Interval recording requires this order: shoot mode, then the 2-second interval, then the
        // start, each answered with result 0.
        Assert.True(mode >= 0 && mode < interval && interval < start, log);
        // At a 2-second interval, at least two stills are logged within 10 seconds.
        Assert.True(sim.Until(() => Count(camera.Output, "interval still DSC") >= 2, 10), camera.Output);

        sim.Press("up");
        Assert.True(sim.Until(() => Count(sim.Screen, Idle) == 2), sim.Screen);
        Assert.Contains("camera.stopIntervalStillRec [] -> {\"id\":1,\"result\":[0]}", camera.Output);
    }

    [Fact]
    public void ACameraThatDoesNotAnswerLeavesTheButtonsUsable()
    {
        int port = Sim.FreePort();
        // Nothing listens on this port yet, so every camera call fails.
        using var sim = Open(port);
        sim.Press("return");
        sim.Press("up");
        sim.Until(() => false, 1.5);
        // After 1.5 seconds neither button has switched to its Stop label.
        Assert.DoesNotContain("[buttons] Stop", sim.Screen);

        // Once a camera host runs on the same port, the same buttons work without reopening the
        // panel.
        using var camera = new Host("camera", "--port", port.ToString());
        sim.Press("up");
        Assert.True(sim.UntilScreen("[buttons] Start Liveview | Stop recording"), sim.Screen + camera.Output);
        sim.Press("return");
        Assert.True(sim.UntilScreen("[buttons] Stop Liveview | Stop recording"), sim.Screen + camera.Output);
    }

    [Fact]
    public void GalleryListsDatesThenADaysThumbnailsAndOpensAStillAndAMovie()
    {
        int port = Sim.FreePort();
        using var log = new Log();
        using var camera = new Host("camera", "--port", port.ToString(), "--seed");
        using var sim = Open(port);
        // The gallery's date is yesterday, formatted as yyyy-MM-dd.
        string day = DateTime.Now.Date.AddDays(-1).ToString("yyyy-MM-dd");
        Assert.True(sim.UntilScreen(Gallery + "/Dates/Date(Clone): " + day), sim.Screen);

        sim.Press("tap " + Gallery + "/Dates/Date(Clone)");
        Assert.True(sim.UntilScreen(Gallery + "/Thumbnails/Thumbnail(Clone)/Type: Movie"), sim.Screen);
        Assert.Equal(2, Count(sim.Screen, "Thumbnail(Clone)/Type: Photo"));
        var thumbs = GameObject.Find(Gallery + "/Thumbnails").GetComponentsInChildren<Image>().Where(i => i.name == "Thumbnail(Clone)").ToArray();
        Assert.Equal(3, thumbs.Length);
        // Each of the three thumbnails gets a 160-pixel-wide sprite.
        Assert.True(sim.Until(() => thumbs.All(t => t.sprite != null && t.sprite.texture.width == 160)), camera.Output);

        var view = GameObject.Find(Gallery + "/ContentView").GetComponent<ContentView>().surfaceView;
        sim.Press("tap " + Gallery + "/Thumbnails/Thumbnail(Clone)");
        // Opening a still loads the full 640×480 image.
        Assert.True(sim.Until(() => view.sprite != null && view.sprite.texture.width == 640 && view.sprite.texture.height == 480), camera.Output);
        Assert.Contains("GET /contents/DSC00001.JPG", camera.Output);
        var photo = view.sprite;
        var photoTexture = photo.texture;
        sim.Press("tap " + Gallery + "/ContentView/ViewPanel/Close");
        Assert.Null(GameObject.Find(Gallery + "/ContentView/ViewPanel"));
        // The #2 tap opens the second thumbnail while the first photo has been closed.
        sim.Press("tap " + Gallery + "/Thumbnails/Thumbnail(Clone)#2");
        Assert.True(sim.Until(() => view.sprite != null && view.sprite.texture.width == 640), camera.Output);
        // Both the sprite and the texture of the earlier photo must have been destroyed, so they
        // compare equal to null.
        Assert.True(photo == null && photoTexture == null, "the photo viewed before is kept");
        sim.Press("tap " + Gallery + "/ContentView/ViewPanel/Close");

        sim.Press("tap " + Gallery + "/Thumbnails/Thumbnail(Clone)#3");
        Assert.True(sim.Until(() => camera.Output.Contains("playback of MAH00003.MP4 started")), camera.Output);
        // Movie playback shows streamed frames narrower than 640 pixels.
        Assert.True(sim.Until(() => view.sprite != null && view.sprite.texture.width < 640), camera.Output);
        sim.Press("tap " + Gallery + "/ContentView/ViewPanel/Close");
        // Closing the viewer stops the camera's streaming.
        Assert.True(sim.Until(() => camera.Output.Contains("serviceAv.stopStreaming")), camera.Output);
        Assert.Null(GameObject.Find(Gallery + "/ContentView/ViewPanel"));

        // The camera goes off after its answer to the movie's next playback, before the stream opens.
        sim.Press("tap " + Gallery + "/Thumbnails/Thumbnail(Clone)#3");
        // The second setStreamingContent call marks the movie's second playback request.
        Assert.True(sim.Until(() => Count(camera.Output, "setStreamingContent") == 2), camera.Output);
        sim.Until(() => false, 0.3);
        camera.Dispose();
        sim.Until(() => false, 1.5);
        // Even with the camera gone before the stream opened, Close still removes the view panel,
        // and no WebStream error is logged.
        sim.Press("tap " + Gallery + "/ContentView/ViewPanel/Close");
        Assert.Null(GameObject.Find(Gallery + "/ContentView/ViewPanel"));
        Assert.DoesNotContain("WebStream", log.ToString());
    }
}
