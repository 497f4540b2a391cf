/*
 * Checks the module through the stubs: its debug endpoint, the audio played when a listed flag is
 * set, and the cards a completed chapter panel draws from map signatures. Each test loads its own
 * module and unloads it at the end. The last two tests compare what was printed to the console.
 * Engine.Scene, the content table, the hook events and Console.Out are static and shared between
 * tests, so the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Celeste.Mod.Helpers;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Celeste.Mod.teleportingEsoterically.Tests;

public class ModuleTests {
    /// <summary>
    /// These are the two lines the stub panel's own Render prints when no hook changes it.
    /// </summary>
    const string Defaults = "draw areaselect/card|draw areaselect/cardtop|";

    // What the action prints, one line after another, each ended by '|'.
    static string Output(Action action) {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        // Restoring in finally keeps a failing action from leaving the console redirected for
        // later tests.
        try { action(); } finally { Console.SetOut(old); }
        return writer.ToString().Replace(Environment.NewLine, "|");
    }

    [Fact]
    public async Task DebugEndpointAnswersOkAndSetsLoennIsOpen() {
        var module = new teleportingEsotericallyModule();
        module.Load();
        // Binding port 0 lets the system pick a free port, which is released again so the debug
        // server can listen on it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var url = $"http://localhost:{((IPEndPoint)free.LocalEndpoint).Port}/";
        free.Stop();
        var server = Everest.DebugRC.Start(url);
        try {
            Assert.False(teleportingEsotericallyModule.LOENN_IS_OPEN);
            Assert.Equal("OK", await new HttpClient().GetStringAsync(url + "teleportingEsoterically/LoennIsOpen"));
            Assert.True(teleportingEsotericallyModule.LOENN_IS_OPEN);
        } finally {
            server.Stop();
            module.Unload();
        }
    }

    [Fact]
    public void SetFlagPlaysAudioEventsOncePerListingUntilUnload() {
        var module = new teleportingEsotericallyModule();
        module.Load();
        var data = new EntityData { Values = { ["flagstodingaling"] = "a,b,a", ["audioevents"] = "event:/x,event:/y" } };
        Engine.Scene.Add(ModLoader.Create(module.GetType().Assembly, "teleportingEsoterically/RoomClearController", data, Vector2.Zero));
        var session = new Session();
        // "a" appears twice in the flag list, so setting it plays both events twice. Clearing it
        // plays nothing, and neither does setting it again after Unload, though the flag still
        // changes each time.
        var twice = "play event:/x fade=0.5|play event:/y fade=0.5|";
        Assert.Equal(twice + twice, Output(() => session.SetFlag("a", true)));
        Assert.Equal("", Output(() => session.SetFlag("a", false)));
        Assert.Empty(session.Flags);
        module.Unload();
        Assert.Equal("", Output(() => session.SetFlag("a", true)));
        Assert.Contains("a", session.Flags);
    }

    [Fact]
    public void CompletedPanelDrawsTheCardsOfItsMapSignature() {
        // This is four folders up from the test output folder, and Crawl needs a Graphics folder
        // there.
        ModLoader.Crawl(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        var module = new teleportingEsotericallyModule();
        module.Load();
        Assert.Equal(Defaults, Output(new OuiChapterPanel("any", true).Render));
        var file = Path.GetTempFileName();
        // SID "one" has two entries, and the first entry's card and cardtop are expected. SID
        // "two" has no cardtop, so its panel draws an empty path.
        File.WriteAllText(file, "<M><Map SID='one' card='c1' cardtop='t1'/><Map SID='one' card='c2'/><Map SID='two' card='c3'/></M>");
        Everest.Content.Files["Graphics/lanlanor/esoterica/MapSignatures"] = file;
        Assert.Equal("draw c1|draw t1|", Output(new OuiChapterPanel("one", true).Render));
        // FileShare.None is refused while another stream holds the file, so this checks that the
        // earlier render closed it.
        new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
        Assert.Equal("draw c3|draw |", Output(new OuiChapterPanel("two", true).Render));
        Assert.Equal(Defaults, Output(new OuiChapterPanel("one", false).Render));
        module.Unload();
        Assert.Equal(Defaults, Output(new OuiChapterPanel("one", true).Render));
    }
}
