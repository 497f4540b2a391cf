/*
 * Hooks the game while the module is loaded, with three parts. A SetFlag hook plays audio events
 * when a room-clear controller in the current scene lists the flag being turned on. An IL hook on
 * the chapter panel's Render swaps the card and card-top texture paths for completed modes of maps
 * listed in an XML content file. A debug remote-control endpoint lets an external editor plugin
 * report that it is open. Load adds all three and Unload removes the same set, so the two must be
 * called in pairs. Instance is set in the constructor and backs the typed Settings, Session and
 * SaveData accessors.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using FMOD;
using Celeste.Mod.Helpers;
using Celeste.Mod;
using Monocle;
using MonoMod.Cil;
using Mono.Cecil.Cil;

namespace Celeste.Mod.teleportingEsoterically;

public class teleportingEsotericallyModule : EverestModule {
    private const string TOP_FOLDER = "ModFiles";
    private const string MOD_FOLDER = "lanlanor_teleportingEsoterically";
    /// <summary>
    /// Set to true by the debug endpoint below.
    /// </summary>
    public static bool LOENN_IS_OPEN = false;

    public static teleportingEsotericallyModule Instance { get; private set; }

    public override Type SettingsType => typeof(teleportingEsotericallyModuleSettings);
    public static teleportingEsotericallyModuleSettings Settings => (teleportingEsotericallyModuleSettings)Instance._Settings;

    public override Type SessionType => typeof(teleportingEsotericallyModuleSession);
    public static teleportingEsotericallyModuleSession Session => (teleportingEsotericallyModuleSession)Instance._Session;

    public override Type SaveDataType => typeof(teleportingEsotericallyModuleSaveData);
    public static teleportingEsotericallyModuleSaveData SaveData => (teleportingEsotericallyModuleSaveData)Instance._SaveData;

    public teleportingEsotericallyModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(teleportingEsotericallyModule), LogLevel.Verbose);
    }

    private List<RCEndPoint> RCEndPoints = new();
    /// <summary>
    /// Runs before the original SetFlag. Playback only happens when the flag is set to true and
    /// appears in the controller's comma-separated flagstodingaling list. Each match then plays
    /// every comma-separated event in audioevents, with its "fade" parameter set to 0.5. For
    /// example, with flagstodingaling "a,b" and flag "b", each event plays once; a flag listed
    /// twice plays them twice.
    /// </summary>
    public static void RoomClearSession_SetFlag(On.Celeste.Session.orig_SetFlag orig, Celeste.Session self, string flag, bool setTo) {
        var c = Engine.Scene.Tracker.GetEntity<Entities.RoomClearController>();
        if (c is not null && setTo) foreach (var f in c.flagstodingaling.Split(',')) {
                if (f != flag) continue;
                foreach (var a in c.audioevents.Split(',')) Audio.Play(a, "fade", 0.5f);
            }
        orig(self, flag, setTo);
    }

    public override void Load() {
        On.Celeste.Session.SetFlag += RoomClearSession_SetFlag;
        IL.Celeste.OuiChapterPanel.Render += IL_Render;
        RCEndPoints.Add(new RCEndPoint {
            Path = "/teleportingEsoterically/LoennIsOpen",
            Name = "Loenn is Open",
            InfoHTML =
                "This is used by Sable's Lönn Plugin to notify the c# code that loenn is open and debugrc works. (Thanks sable!)",
            Handle = (c) => {
                LOENN_IS_OPEN = true;
                Everest.DebugRC.Write(c, "OK");
            }
        });
        foreach (var p in RCEndPoints) Everest.DebugRC.EndPoints.Add(p);
    }

    public static void IL_Render(ILContext il) {
        var c = new ILCursor(il);
        // Each match leaves the path string on the stack. Pushing the panel and calling the
        // delegate replaces that string with the returned path.
        while (c.TryGotoNext(MoveType.After, x => x.MatchLdstr("areaselect/card"))) {
            c.Emit(OpCodes.Ldarg_0); //Get OuiChapterPanel
            c.EmitDelegate(ChangeTexture);
        }
        // Rewinds because the first loop leaves the cursor past its last match.
        c.Index = 0;
        while (c.TryGotoNext(MoveType.After, x => x.MatchLdstr("areaselect/cardtop"))) {
            c.Emit(OpCodes.Ldarg_0); //Get OuiChapterPanel
            c.EmitDelegate(ChangeTopTexture);
        }
    }

    /// <summary>
    /// Loads the XML from mod content on every call. The first Map element whose SID equals the
    /// area's SID supplies the card path; otherwise the original path is kept.
    /// </summary>
    private static string ChangeTexture(string mtexture, OuiChapterPanel self) {
        if (!self.DisplayedStats.Modes[(int)self.Area.Mode].Completed) return mtexture;
        XmlDocument xml = new();
        using (var s = Everest.Content.Get("Graphics/lanlanor/esoterica/MapSignatures").Stream) xml.Load(s);
        foreach (XmlElement map in xml.SelectNodes("//Map")) {
            if (AreaData.Get(self.Area).SID != map.GetAttribute("SID")) continue;
            return map.GetAttribute("card");
        }

        return mtexture;
    }

    /// <summary>
    /// Same lookup as ChangeTexture, but returns the cardtop attribute.
    /// </summary>
    private static string ChangeTopTexture(string mtexture, OuiChapterPanel self) {
        if (!self.DisplayedStats.Modes[(int)self.Area.Mode].Completed) return mtexture;
        XmlDocument xml = new();
        using (var s = Everest.Content.Get("Graphics/lanlanor/esoterica/MapSignatures").Stream) xml.Load(s);
        foreach (XmlElement map in xml.SelectNodes("//Map")) {
            if (AreaData.Get(self.Area).SID != map.GetAttribute("SID")) continue;
            return map.GetAttribute("cardtop");
        }

        return mtexture;
    }

    /// <summary>
    /// Removes both hooks and the debug endpoint.
    /// </summary>
    public override void Unload() {
        On.Celeste.Session.SetFlag -= RoomClearSession_SetFlag;
        IL.Celeste.OuiChapterPanel.Render -= IL_Render;
        foreach (var p in RCEndPoints) Everest.DebugRC.EndPoints.Remove(p);
        // Clearing lets a later Load add the endpoint again without duplicates.
        RCEndPoints.Clear();
    }
}
