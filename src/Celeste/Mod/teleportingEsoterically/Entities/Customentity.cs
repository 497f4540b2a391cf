/*
 * Defines a map entity with no behavior beyond placing itself at its data position plus the room
 * offset.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.teleportingEsoterically.Entities {
[CustomEntity("teleportingEsoterically/customentity")]
public class Customentity : Entity {

public Customentity(EntityData data, Vector2 offset)
: base(data.Position + offset)
{
}

}

}
