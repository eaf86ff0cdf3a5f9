using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixvavo.Core.Helpers.Cache;
using Ixvavo.Core.Models;
using Newtonsoft.Json.Linq;
using File = System.IO.File;
using UnityEngine;
using Xunit;

public class UploadTests
{
    // A dive session in the tablet's cache, written by the program's own cache helper: one photo,
    // one sketch, a textual note of two lines, a two-line JSON log; closed (with its duration) or still open.
    static DiveSession Session(Sim sim, bool closed)
    {
        // The invariant culture fixes how the helper formats and parses numbers such as
        // coordinates and the duration, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        IxvavoCacheHelper.checkingIntegrityCache(sim.Data, null, null, null);
        DiveSession s = null;
        // The session comes back through the callback and s is used right after, so the test
        // relies on it being set before the call returns.
        IxvavoCacheHelper.createDiveSessionInstance("diver@example.com", new Device("AA:BB:CC:00:11:22", "tablet", "android"), new Place { id = 1 },
            new UnderwaterSite { id = 10 }, new DiveProfile { id = 100, project = "garbero" }, "free exploration", null, r => s = r, null);
        byte[] jpg = new Texture2D(4, 4).EncodeToJPG();
        var photo = new Photo { type = "recreative", comment = "", filename = "image", fileExtension = "jpg", width = 4, height = 4,
            timestamp = DateTime.Now, sensors_values = "{}", gps_coordinate = new GPSCoordinate(44.3001, 9.2101, -12) };
        var sketch = new SketchNote { filename = "image", fileExtension = "jpg", width = 4, height = 4, timestamp = DateTime.Now,
            sensors_values = "{}", gps_coordinate = new GPSCoordinate(44.3002, 9.2102, -14) };
        var text = new TextualNote { comment = "moray under the boulder\nby the anchor", timestamp = DateTime.Now, sensors_values = "{}", gps_coordinate = new GPSCoordinate(44.3003, 9.2103, -15) };
        // Each item is saved at index 0; the tests later find the photo under photos/recreative/0
        // and the sketch under sketch_notes/0 in the session folder.
        Assert.True(IxvavoCacheHelper.saveTargetPhotoIntoDiveSession(s.keystring_name, 0, photo, jpg));
        Assert.True(IxvavoCacheHelper.saveTargetSketchNoteIntoDiveSession(s.keystring_name, 0, sketch, jpg));
        Assert.True(IxvavoCacheHelper.saveTargetTextualNoteIntoDiveSession(s.keystring_name, 0, text));
        File.WriteAllText(Path.Combine(s.absolute_basepath, "log", "log.txt"), "{\"step\":1}\n{\"step\":2}\n");
        // The items also go into the in-memory lists before closing, and the duration of 754 is
        // what the first test reads back from session.json.
        s.photos.Add(photo);
        s.sketchNotes.Add(sketch);
        s.textualNotes.Add(text);
        s.duration = 754;
        if (closed) Assert.True(IxvavoCacheHelper.closeDiveSessionInstance(s));
        return s;
    }

    static JToken Stored(string store, string path) => JToken.Parse(File.ReadAllText(Path.Combine(store, "sessions", "1", path)));
    static string Info(DiveSession s) => File.ReadAllText(Path.Combine(s.absolute_basepath, "dive_general_info.txt"));

    [Fact]
    public void AClosedSessionGoesUpWholeAtBootAndLeavesTheTabletWhileAnOpenOneStays()
    {
        using var sim = new Sim().WithCloud();
        string store = Path.Combine(sim.Data, "store");
        var open = Session(sim, false);
        var closed = Session(sim, true);
        sim.Start();
        // The closed session's folder vanishing from the tablet marks the end of its upload; on a
        // time-out the cloud's output is shown.
        Assert.True(sim.Until(() => !Directory.Exists(closed.absolute_basepath)), sim.Cloud.Output);

        var session = Stored(store, "session.json");
        Assert.Equal("AA:BB:CC:00:11:22", (string)session["id_device"]);
        Assert.Equal(100, (int)session["id_dive_profile"]);
        Assert.Equal(754, (int)session["duration"]);
        Assert.Equal("free exploration", (string)session["type"]);
        Assert.True((bool)session["completed"]);
        Assert.Equal(44.3001, (double)Stored(store, "photos/1/info.json")["gps_coordinate"]["latitude"], 6);
        Assert.True(File.Exists(Path.Combine(store, "sessions", "1", "photos", "1", "image.jpg")));
        Assert.Equal(-14, (double)Stored(store, "sketch_notes/1/info.json")["gps_coordinate"]["altitude"], 6);
        Assert.True(File.Exists(Path.Combine(store, "sessions", "1", "sketch_notes", "1", "image.jpg")));
        var note = Stored(store, "textual_notes/1/info.json")["textual_note"];
        Assert.Equal("moray under the boulder\nby the anchor", (string)note["comment"]);
        Assert.Equal(9.2103, (double)note["gps_coordinate"]["longitude"], 6);
        // The two-line log.txt arrives as a JSON array, one element per line, so index 1 holds
        // step 2.
        Assert.Equal(2, (int)Stored(store, "log.json")[1]["step"]);

        Assert.True(Directory.Exists(open.absolute_basepath));            // never closed: not sent
        Assert.False(Directory.Exists(Path.Combine(store, "sessions", "2")));
    }

    [Fact]
    public void NothingGoesUpOfflineAndAFailedStepKeepsTheSessionAndItsCloudId()
    {
        using var sim = new Sim();
        string store = Path.Combine(sim.Data, "store");
        var s = Session(sim, true);
        string sketch = Path.Combine(s.absolute_basepath, "sketch_notes", "0", "image.jpg");
        // With the sketch image moved aside, the sketch step cannot read its file, while the rest
        // of the session stays in place.
        File.Move(sketch, sketch + ".away");
        sim.Start();
        Assert.True(sim.UntilScreen(Sim.Offline), sim.Screen);
        Assert.DoesNotContain("[cloud_id]", Info(s));

        sim.WithCloud();
        sim.Press("down");                                       // Retry: online now; the sketch cannot be read
        // The photo folder disappearing shows the photo went up and left the tablet although the
        // session folder stays.
        Assert.True(sim.Until(() => !Directory.Exists(Path.Combine(s.absolute_basepath, "photos", "recreative", "0"))), sim.Cloud.Output);
        Assert.Contains("[cloud_id]:1", Info(s));
        Assert.True(Directory.Exists(Path.Combine(s.absolute_basepath, "textual_notes", "0")));
        // completed stays false while a step has failed and turns true only once the next boot
        // finishes the session.
        Assert.False((bool)Stored(store, "session.json")["completed"]);

        File.Move(sketch + ".away", sketch);
        EngineRuntime.LoadScene();                               // the next boot goes on with cloud id 1
        Assert.True(sim.Until(() => !Directory.Exists(s.absolute_basepath)), sim.Cloud.Output);
        // Splitting on the request line gives 2 parts for exactly one createDiveSession across
        // both boots, so the second boot reused cloud id 1 instead of creating another session.
        Assert.Equal(2, sim.Cloud.Output.Split("POST /divycloudws/public/api/createDiveSession").Length);
        Assert.True((bool)Stored(store, "session.json")["completed"]);
        Assert.True(File.Exists(Path.Combine(store, "sessions", "1", "sketch_notes", "1", "image.jpg")));
        Assert.True(File.Exists(Path.Combine(store, "sessions", "1", "textual_notes", "1", "info.json")));
        // No photos/2 in the store means the photo sent in the first run was not sent again.
        Assert.False(Directory.Exists(Path.Combine(store, "sessions", "1", "photos", "2")));
    }

    [Fact]
    public void AReplyWithoutASessionIdFailsThatSessionAndTheNextStillGoesUp()
    {
        using var sim = new Sim();
        Session(sim, true);
        Session(sim, true);
        using var cloud = new HttpListener();   // a cloud that answers every request with {}
        cloud.Prefixes.Add($"http://127.0.0.1:{sim.CloudPort}/");
        cloud.Start();
        int created = 0;
        Task.Run(() =>
        {
            while (cloud.IsListening)
            {
                var c = cloud.GetContext();
                if (c.Request.Url.AbsolutePath.EndsWith("/createDiveSession")) Interlocked.Increment(ref created);
                // An empty JSON object answers every call, so the create request yields no session
                // id.
                c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{}"));
                c.Response.Close();
            }
        });
        sim.Start();
        // Two create requests show the first session's failure did not stop the second one from
        // being tried.
        Assert.True(sim.Until(() => created == 2), "createDiveSession requests: " + created);
    }
}
