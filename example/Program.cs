// Does the mod loader's part: content, the module with its settings, session and save data, the
// debug server, then typed commands.
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Helpers;
using Celeste.Mod.teleportingEsoterically;
using Microsoft.Xna.Framework;
using Monocle;

// Registers each file under the Graphics folder of the first argument's folder, or of the working
// folder, keyed by its relative path without extension. A folder with no Graphics subfolder makes
// this throw.
ModLoader.Crawl(args.Length > 0 ? args[0] : ".");
var module = new teleportingEsotericallyModule();
// The stub module base leaves settings, session and save data null, so they are built here from
// the types the module declares, before Load runs.
module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
module.Load();
// The port comes from DEBUGRC_PORT, else 32270. The trailing slash is needed because HttpListener
// prefixes must end in '/'.
var prefix = $"http://localhost:{Environment.GetEnvironmentVariable("DEBUGRC_PORT") ?? "32270"}/";
Everest.DebugRC.Start(prefix);
Console.WriteLine("debug server on " + prefix);
var session = new Session();
for (string line; (line = Console.ReadLine()) != null;) {
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // An empty line has no first word, so it falls through every case, as does any unknown
    // command.
    switch (w.FirstOrDefault()) {
        case "entity":
            // The command is "entity ID X Y key=value...". Coordinates parse in the current
            // culture, and a pair without '=' throws when p[1] is read.
            var data = new EntityData { Position = new Vector2(float.Parse(w[2]), float.Parse(w[3])) };
            foreach (var p in w.Skip(4).Select(a => a.Split('=', 2))) data.Values[p[0]] = p[1];
            // RoomClearController adds this offset to the position, so "entity ID 0 0" places it
            // at (320, 180).
            var e = ModLoader.Create(typeof(teleportingEsotericallyModule).Assembly, w[1], data, new Vector2(320, 180));
            if (e == null) Console.WriteLine("no entity registered under " + w[1]);
            else { Engine.Scene.Add(e); Console.WriteLine($"{e.GetType().Name} at {e.Position}"); }
            break;
        case "flag":
            // "flag NAME" sets the flag, and only a third word of exactly "off" clears it.
            session.SetFlag(w[1], w.Length < 3 || w[2] != "off");
            Console.WriteLine("flags: " + string.Join(",", session.Flags));
            break;
        case "panel":
            // "panel SID [completed]" renders a panel for a newly added map with that SID.
            new OuiChapterPanel(w[1], w.Length > 2 && w[2] == "completed").Render();
            break;
        case "unload":
            module.Unload();
            Console.WriteLine("unloaded");
            break;
    }
}
