/*
 * Runtime record of one ability on one entity: its attributes, current state object, cast inputs,
 * active trigger records, autocast and tech flags and the per-tick time budget. The processor
 * reads and writes these fields directly while ticking and transitioning states. Instances are
 * pooled, and Release returns each field to its default so a reused instance starts blank.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [DebuggerDisplay("Name = {Attributes.Name}")]
    public class Ability : IKeyedAbility, IReleasable
    {
        /// <summary>
        /// Filled by CastAbility and emptied whenever the ability is recast or shut down.
        /// </summary>
        public readonly Collection<StatefulEventTriggerActionRecord<AbilityStatefulEventTrigger, AbilityTriggerEventID>> ActiveStatefulEventTriggers;
        public ActionBase OnCastAction;
        /// <summary>
        /// Paired with OnCastAction; both are cleared together when the ability is shut down.
        /// </summary>
        public ActionStateContainer OnCastActionState;
        public ActionThreadDelegate OnCastActionThreadTerminatedCallback;
        public ActionResult LastCastActionResult;
        /// <summary>
        /// Either the shared idle singleton or a pooled state; null only after Release.
        /// </summary>
        public AbilityStateBase CurrentState;
        public readonly AbilityCastInput InUseCastInput;
        public readonly AbilityCastInput MostRecentCastInput;
        /// <summary>
        /// Written by AdvanceStateTime and read by the processor to decide whether to tick the
        /// ability again this tick.
        /// </summary>
        public Real ProcessorTimeRemainingForTick;
        public bool BreakProcessingForTick;
        /// <summary>
        /// Kept through lifetime stage changes; an ability that starts autocasting is forced to
        /// true.
        /// </summary>
        public bool PersistThroughLifetime;
        /// <summary>
        /// Set when the ability is added and cleared once a matching tech change resolves
        /// TechRequirementsMet.
        /// </summary>
        public bool TechRequirementsDirty;
        public bool TechRequirementsMet;
        /// <summary>
        /// Requested autocast setting, copied into AutocastActive at the next state transition.
        /// </summary>
        public bool AutocastNext;
        public bool AutocastActive;
        public bool IgnoreStickyRecast;
        /// <summary>
        /// Next ability in a toggle chain; removal and tech resolution both follow it.
        /// </summary>
        public Ability ToggleToAbility;

        private AbilityAttributes mAttributes;

        public Ability()
        {
            ActiveStatefulEventTriggers = new Collection<StatefulEventTriggerActionRecord<AbilityStatefulEventTrigger, AbilityTriggerEventID>>();
            InUseCastInput = new AbilityCastInput();
            MostRecentCastInput = new AbilityCastInput();
        }

        /// <summary>
        /// The ability's data, as the AI reads it.
        /// </summary>
        public AbilityAttributes Self
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }
        }

        public AbilityAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mAttributes = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            ActiveStatefulEventTriggers.Clear(false);
            OnCastAction = null;
            OnCastActionState = null;
            OnCastActionThreadTerminatedCallback = null;
            LastCastActionResult = default(ActionResult);
            // The cast inputs are readonly as well and are cleared in place.
            InUseCastInput.Clear();
            MostRecentCastInput.Clear();
            CurrentState = null;
            ProcessorTimeRemainingForTick = Real.Zero;
            BreakProcessingForTick = false;
            PersistThroughLifetime = false;
            TechRequirementsDirty = false;
            TechRequirementsMet = false;
            AutocastNext = false;
            AutocastActive = false;
            IgnoreStickyRecast = false;
            ToggleToAbility = null;
            mAttributes = null;
        }

        public bool OnCooldown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A null state, as after Release, counts as not cooling down.
                return CurrentState != null && CurrentState.GetStateFlag() == AbilityStateFlags.Cooldown;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"Ability({mAttributes?.Name})";
        }
    }
}
