/*
 * Holds per-save data for the module; it declares no fields.
 */
using Newtonsoft.Json;

namespace Celeste.Mod.teleportingEsoterically;

public class teleportingEsotericallyModuleSaveData : EverestModuleSaveData {
}
