// Stand-in for the game, its mod loader, engine and sound library, and the hook assemblies the
// loader generates: only what the mod calls. Harmony patches the IL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using HarmonyLib;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using Emit = System.Reflection.Emit;

namespace Celeste.Mod {
public abstract class EverestModule {
    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;
    public virtual Type SettingsType => null;
    public virtual Type SessionType => null;
    public virtual Type SaveDataType => null;
    public abstract void Load();
    public abstract void Unload();
}

public class EverestModuleSettings { }
public class EverestModuleSession { }
public class EverestModuleSaveData { }

public enum LogLevel { Verbose }

public static class Logger {
    /// <summary>
    /// Does nothing in this stub, whereas Everest's Logger keeps the level for the tag and filters
    /// that tag's messages by it.
    /// </summary>
    public static void SetLogLevel(string tag, LogLevel level) { }
}

public class RCEndPoint {
    public string Path, Name, InfoHTML;
    public Action<HttpListenerContext> Handle;
}

public class ModAsset {
    public Stream Stream;
}

public static class Everest {
    public static class DebugRC {
        public static List<RCEndPoint> EndPoints = new();
        public static void Write(HttpListenerContext c, string text) => c.Response.Close(System.Text.Encoding.UTF8.GetBytes(text), false);

        public static HttpListener Start(string prefix) {
            var l = new HttpListener();
            l.Prefixes.Add(prefix);
            l.Start();
            Task.Run(async () => {
                for (;;) {
                    var c = await l.GetContextAsync();
                    var e = EndPoints.Find(p => p.Path == c.Request.Url.AbsolutePath);
                    if (e != null) e.Handle(c);
                    else { c.Response.StatusCode = 404; c.Response.Close(); }
                }
            });
            return l;
        }
    }

    public static class Content {
        // Asset path (relative to the mod folder, no extension) to its file.
        public static Dictionary<string, string> Files = new();
        public static ModAsset Get(string path) => Files.TryGetValue(path, out var f) ? new ModAsset { Stream = File.OpenRead(f) } : null;
    }
}
}

namespace Celeste.Mod.Helpers {
// The loader's part that the example and the tests share.
public static class ModLoader {
    public static void Crawl(string modFolder) {
        foreach (var f in Directory.EnumerateFiles(Path.Combine(modFolder, "Graphics"), "*", SearchOption.AllDirectories))
            Everest.Content.Files[Path.ChangeExtension(Path.GetRelativePath(modFolder, f), null).Replace('\\', '/')] = f;
    }

    public static Entity Create(Assembly mod, string id, EntityData data, Vector2 offset) {
        var t = mod.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<Entities.CustomEntityAttribute>()?.IDs.Contains(id) == true);
        return t == null ? null : (Entity)Activator.CreateInstance(t, data, offset);
    }
}
}

namespace Celeste.Mod.Entities {
public class CustomEntityAttribute : Attribute {
    public string[] IDs;
    public CustomEntityAttribute(params string[] ids) => IDs = ids;
}
}

namespace FMOD.Studio {
public class EventInstance { }
}

namespace Celeste {
public class Session {
    public HashSet<string> Flags = new();
    public void SetFlag(string flag, bool setTo = true) =>
        On.Celeste.Session.Chain((s, f, t) => { if (t) s.Flags.Add(f); else s.Flags.Remove(f); })(this, flag, setTo);
}

public static class Audio {
    /// <summary>
    /// Prints the path, parameter and value instead of playing an FMOD event, and returns a new
    /// empty instance.
    /// </summary>
    public static FMOD.Studio.EventInstance Play(string path, string param, float value) {
        Console.WriteLine(FormattableString.Invariant($"play {path} {param}={value}"));
        return new();
    }
}

public enum AreaMode { Normal }
public struct AreaKey { public int ID; public AreaMode Mode; }
public class AreaModeStats { public bool Completed; }
public class AreaStats { public AreaModeStats[] Modes = { new() }; }

public class AreaData {
    public static List<AreaData> Areas = new();
    public string SID;
    public static AreaData Get(AreaKey area) => Areas[area.ID];
}

public class OuiChapterPanel : Entity {
    public AreaKey Area;
    public AreaStats DisplayedStats = new();

    // Shows a map of this SID, its mode completed or not.
    public OuiChapterPanel(string sid, bool completed) : base(Vector2.Zero) {
        AreaData.Areas.Add(new AreaData { SID = sid });
        Area.ID = AreaData.Areas.Count - 1;
        DisplayedStats.Modes[0].Completed = completed;
    }

    /// <summary>
    /// Only prints two texture paths, whereas Celeste's panel draws its whole card and contents.
    /// </summary>
    public override void Render() {
        Draw("areaselect/card");
        Draw("areaselect/cardtop");
    }

    static void Draw(string path) => Console.WriteLine("draw " + path);
}

public class EntityData {
    public Vector2 Position;
    public Dictionary<string, object> Values = new();
    public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v.ToString() : defaultValue;
}
}

namespace Monocle {
public class TrackedAttribute : Attribute { }

public class Entity {
    public Vector2 Position;
    public Entity(Vector2 position) => Position = position;
    public virtual void Render() { }
}

public class Scene {
    public Tracker Tracker = new();
    /// <summary>
    /// Keeps only types marked Tracked and puts them straight into the tracker, whereas Monocle's
    /// Scene keeps every entity and adds it to its lists and tracker when it next updates them.
    /// </summary>
    public void Add(Entity e) {
        if (e.GetType().IsDefined(typeof(TrackedAttribute))) Tracker.Entities.Add(e);
    }
}

public class Tracker {
    internal List<Entity> Entities = new();
    public T GetEntity<T>() where T : Entity => Entities.OfType<T>().FirstOrDefault();
}

public static class Engine {
    public static Scene Scene = new();
}
}

namespace On.Celeste {
public static class Session {
    public delegate void orig_SetFlag(global::Celeste.Session self, string flag, bool setTo);
    public delegate void hook_SetFlag(orig_SetFlag orig, global::Celeste.Session self, string flag, bool setTo);
    public static event hook_SetFlag SetFlag;

    // Wraps the original setter in each hook, the last added outermost.
    internal static orig_SetFlag Chain(orig_SetFlag orig) {
        foreach (hook_SetFlag h in SetFlag?.GetInvocationList() ?? new Delegate[0]) {
            var inner = orig;
            orig = (s, f, t) => h(inner, s, f, t);
        }
        return orig;
    }
}
}

namespace IL.Celeste {
public static class OuiChapterPanel {
    static ILContext.Manipulator hooks;
    static readonly Harmony harmony = new("IL.Celeste.OuiChapterPanel");

    public static event ILContext.Manipulator Render {
        add { hooks += value; Patch(); }
        remove { hooks -= value; Patch(); }
    }

    static void Patch() {
        harmony.UnpatchAll(harmony.Id);
        if (hooks != null) harmony.Patch(typeof(global::Celeste.OuiChapterPanel).GetMethod("Render"), transpiler: new HarmonyMethod(typeof(OuiChapterPanel), nameof(Transpile)));
    }

    static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instrs) {
        var il = new ILContext { Instrs = instrs.ToList() };
        hooks(il);
        return il.Instrs;
    }
}
}

namespace MonoMod.Cil {
public enum MoveType { After }

public class ILContext {
    public delegate void Manipulator(ILContext il);
    public List<CodeInstruction> Instrs;
}

public class ILCursor {
    readonly ILContext il;
    public int Index;
    public ILCursor(ILContext il) => this.il = il;

    public bool TryGotoNext(MoveType moveType, Func<CodeInstruction, bool> predicate) {
        for (int i = Index; i < il.Instrs.Count; i++)
            if (predicate(il.Instrs[i])) { Index = i + 1; return true; }
        return false;
    }

    public void Emit(Mono.Cecil.Cil.OpCode op) =>
        il.Instrs.Insert(Index++, new CodeInstruction((Emit.OpCode)typeof(Emit.OpCodes).GetFields().Select(f => f.GetValue(null)).First(o => ((Emit.OpCode)o).Value == op.Value)));

    public void EmitDelegate<T>(T d) where T : Delegate => il.Instrs.Insert(Index++, CodeInstruction.CallClosure(d));
}

public static class ILPatternMatchingExt {
    public static bool MatchLdstr(this CodeInstruction instr, string value) => instr.Is(Emit.OpCodes.Ldstr, value);
}
}
