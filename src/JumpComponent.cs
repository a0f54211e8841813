using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// <para>
    /// This component holds all the state and data for the current Jump by the assigned <see cref="Entity"/>.
    /// </para>
    /// </summary>
    public class JumpComponent : PooledComponentBase<Sim, JumpComponent>
    {
        /// <summary>
        /// Remaining processing time for jump within the current tick.
        /// </summary>
        public Real ProcessorTimeRemainingForTick;
        /// <summary>
        /// Whether the Jump should no longer be processed during the current tick.
        /// </summary>
        public bool BreakProcessingForTick;
        /// <summary>
        /// The current <see cref="JumpStateBase"/> cached by the <see cref="Entity"/>.
        /// </summary>
        public JumpStateBase CurrentState;
        /// <summary>
        /// Whether the <see cref="Entity"/> has reached the apex of their Jump or not.
        /// </summary>
        public bool HasReachedApex;
        /// <summary>
        /// Whether the <see cref="Entity"/> has collided with the map at least once on this Jump or not.
        /// </summary>
        public bool HasCollidedWithMap;
        /// <summary>
        /// Whether the <see cref="Entity"/> has returned to their starting Jump location after this Jumps conclusion or not.
        /// </summary>
        public bool JumpCompleted;
        /// <summary>
        /// The initial <see cref="MapLocation"/> of where the jump was initiated.
        /// </summary>
        public Target<Sim> Target;
        /// <summary>
        /// The <see cref="JumpActionData"/> provided for this jump.
        /// </summary>
        public JumpActionProvider JumpActionProvider;
        /// <summary>
        /// Constant for stating the expected amount of <see cref="StatefulEventTriggerActionRecord{TTrigger, TEventID}"/> 
        /// entries within the <see cref="ActiveStatefulEventTriggers"/> <see cref="Collection{T}"/> container.
        /// The number is equal to the total amount of <see cref="JumpStatefulEventTrigger"/> enumeration identifiers.
        /// </summary>
        const int kExpectedStatefulEventTriggerCount = 5;
        /// <summary>
        /// Collection of actively triggered <see cref="JumpStatefulEventTrigger"/>'s paired with their current response
        /// <see cref="TriggerActionStageFlags"/>.
        /// </summary>
        public readonly Collection<StatefulEventTriggerActionRecord<JumpStatefulEventTrigger, JumpTriggerEventID>> ActiveStatefulEventTriggers
            = new Collection<StatefulEventTriggerActionRecord<JumpStatefulEventTrigger, JumpTriggerEventID>>(kExpectedStatefulEventTriggerCount);

        /// <summary>
        /// Initializes a new instance of or borrows an unused instance of a <see cref="JumpComponent"/>.
        /// </summary>
        /// <param name="actionProvider">The <see cref="JumpActionProvider"/> for this jump.</param>
        /// <param name="target">The initial <see cref="MapLocation"/> of where the jump was initiated.</param>
        /// <returns>A borrowed instance of <see cref="JumpComponent"/>.</returns>
        public static JumpComponent Reserve(JumpActionProvider actionProvider, Target<Sim> target)
        {
            // Borrow may return a reused instance, so every per-jump field is reset below.
            var r = Reserve();
            // Starting with the break flag true keeps a fresh jump from being stepped before the
            // processor resets it at the start of its next tick.
            r.BreakProcessingForTick = true;
            // A null state lets the first TransitionStates call skip exit handling and only enter
            // the first state.
            r.CurrentState = null;
            r.HasReachedApex = false;
            r.HasCollidedWithMap = false;
            r.JumpCompleted = false;

            // Target and provider are the copies made by the request handler, so the component
            // owns them.
            r.Target = target;

            r.JumpActionProvider = actionProvider;

            // Time is refilled from the processor's delta at the start of each tick.
            r.ProcessorTimeRemainingForTick = Real.Zero;
            return r;
        }

        /// <inheritdoc />
        protected override void OnPoolObjectReleased()
        {
            // Triggers are cleared on release so a reused component starts with no active
            // triggers; the collection keeps its capacity of five.
            if (ActiveStatefulEventTriggers.Count > 0)
            {
                ActiveStatefulEventTriggers.Clear();
            }
        }
    }
}
