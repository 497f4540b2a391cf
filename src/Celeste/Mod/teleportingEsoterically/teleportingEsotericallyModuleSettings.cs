/*
 * Holds user settings for the module; it declares no fields.
 */
using Newtonsoft.Json;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.teleportingEsoterically;

public class teleportingEsotericallyModuleSettings : EverestModuleSettings {
}
