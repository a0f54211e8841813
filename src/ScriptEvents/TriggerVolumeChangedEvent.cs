/*
 * Relays trigger-volume content changes to the Lua callbacks registered as TriggerVolumeChanged,
 * through LuaEventBase's subscription and dispatch.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    public class TriggerVolumeChangedEvent : LuaEventBase<TriggerVolumeContentsModified>
    {
        /// <summary>
        /// Scripts read the kind of change, the volume entity, the volume name and the entity that
        /// caused the change under these keys.
        /// </summary>
        public const string kTriggerChangeType = "triggerChangeType";
        public const string kTriggerVolumeEntity = "triggerVolumeEntity";
        public const string kTriggerVolumeName = "triggerVolumeName";
        public const string kTriggeringEntity = "triggeringEntity";

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.TriggerVolumeChanged;
        }

        /// <summary>
        /// Adds nothing, so the base handler passes the existing table to the callbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(TriggerVolumeContentsModified ev)
        {
        }
    }
}
