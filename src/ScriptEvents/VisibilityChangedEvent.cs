using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Components.FogOfWar;
using Carbon.Scripting.Lua;
using Carbon.Simulation.ScriptModules;

namespace Carbon.Simulation.ScriptEvents
{
    /// <summary>
    /// Forwards spot-state changes, but events raised in stealth mode never reach scripts.
    /// </summary>
    public class VisibilityChangedEvent:LuaEventBase<SpotStateEvent>
    {
        public const string kEntity = "entity";
        public const string kInStealthMode = "inStealthMode";
        public const string kSpotStateCommander = "spotStateCommander";
        public const string kNewSpotState = "newSpotState";
        public const string kOldSpotState = "oldSpotState";
        
        /// <summary>
        /// Not read or written by the code shown here.
        /// </summary>
        private Entity<Sim> mSpotStateCommander;

        protected override ScriptEventTypes ScriptFiringType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => ScriptEventTypes.VisibilityChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void PopulateTableData(SpotStateEvent ev)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnBaseEvent(SpotStateEvent ev)
        {
            // Returning here skips base.OnBaseEvent, so stealth events never run the script
            // callback.
            if(ev.InStealthMode)
                return;

            // Before the first event the key is missing; the stored state starts at Hidden.
            if (mContextTable[kSpotStateCommander] == null)
                mContextTable[kSpotStateCommander] = (int)SpotState.Hidden;

            // The cast needs the key to be present with an integer value before the first event.
            int spotStateValue = (int)mContextTable[kSpotStateCommander];
            
            // The new state is the highest any commander now has of the entity.
            int newSpotStateValue = (int)SpotState.Hidden;
            foreach (var spot in ev.CommanderSpotMap)
            {
                if ((int)spot.Value > newSpotStateValue)
                    newSpotStateValue = (int)spot.Value;
            }

            // Only writes when the stored value is below the new state, and then writes the new
            // state.
            if(spotStateValue < newSpotStateValue)
                mContextTable[kSpotStateCommander] = newSpotStateValue;
            
            base.OnBaseEvent(ev);
        }
    }
}
