using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.teleportingEsoterically.Entities {
/// <summary>
/// Placeable map entity under this ID; while in the scene, setting a flag it lists plays its audio events.
/// </summary>
[CustomEntity("teleportingEsoterically/RoomClearController")]
[Tracked]
public class RoomClearController : Entity {
public string flagstodingaling;
public string audioevents;

public RoomClearController(EntityData data, Vector2 offset)
: base(data.Position + offset)
{
flagstodingaling = data.Attr("flagstodingaling");
audioevents = data.Attr("audioevents");
}

}

}
