/*
 * Defines a map entity with no behavior beyond placing itself at its data position plus the room
 * offset.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.teleportingEsoterically.Entities {
[CustomEntity("teleportingEsoterically/KONAMI")]
public class KONAMI : Entity {

public KONAMI(EntityData data, Vector2 offset)
: base(data.Position + offset)
{
}

}

}
