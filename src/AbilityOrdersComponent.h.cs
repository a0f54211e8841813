/*
 * Holds one entity's ability orders: a queue of orders waiting to start, a stack of orders that
 * have started, and whether the entity runs an order or its automatic goal. It also owns the
 * static pool that every AbilityOrder comes from and the counter that numbers them, both restarted
 * when the component's pool IDs are initialised. Orders are reserved here but listed on several
 * casters at once, so releasing a component never releases them; the processor returns an order
 * once no caster is left on it. GetChecksum folds the state and both lists' order IDs into one
 * number.
 */
using System.Runtime.CompilerServices;
using Carbon.Animation.Data;
using Carbon.Attributes;
using Carbon.Brain;
using Carbon.Core;
using Carbon.Core.AI.StateComponents;
using Carbon.Core.Collections;
using Carbon.Core.Debugging;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Random;
using Carbon.Core.Services;
using Carbon.Data.Database;
using Carbon.Diagnostics;
using Carbon.Network.Attributes;
using Carbon.Network.Data;
using Carbon.Network.Replication;
using Carbon.Network.Serialization;
using Carbon.Network.Simulation;
using Carbon.Simulation.Data;
using Carbon.Simulation.Tasks;

namespace Carbon.Simulation {
    public sealed class AbilityOrdersComponent : PooledComponentBase<Sim, AbilityOrdersComponent> {
        /// <summary>
        /// Capacities the two order lists start with: 20 for the queue and 2 for the active stack.
        /// </summary>
        public const int kExpectedOrderCount = 20;
        public const int kExpectedActiveOrderCount = 2;

        const int kAbilityOrdersPerEntity = 3;

        /// <summary>
        /// 7,200 orders (2 × 3 × 1200) are reserved up front; the growth constant below, 3,600 (2 ×
        /// 3 × 600), is passed to the pool as its second argument.
        /// </summary>
        const int kAbilityOrderPoolSize = kExpectedActiveOrderCount * kAbilityOrdersPerEntity * 1200;
        const int kAbilityOrderPoolGrowth = kExpectedActiveOrderCount * kAbilityOrdersPerEntity * 600;

        AbilityOrdersAttributes mAttributes;

        /// <summary>
        /// Orders waiting to start, oldest first: the processor appends and dequeues from the head,
        /// except that a Push puts its order in front.
        /// </summary>
        public readonly Collection<AbilityOrder> OrderQueue;

        /// <summary>
        /// Orders that have started; the last entry is the current order, and the processor walks
        /// it from the end so that removals leave unvisited entries in place.
        /// </summary>
        public readonly Collection<AbilityOrder> ActiveOrderStack;

        /// <summary>
        /// The processor sets this to ExecutingAbilityOrder when an order starts and back to
        /// ExecutingAutomaticGoal when the last active order stops.
        /// </summary>
        public AbilityOrdersExecutionState ExecutionState;

        /// <summary>
        /// Shared by every component instance; orders can only be reserved or released between
        /// InitializePooledComponentID and ShutdownPooledComponentID, while this is set.
        /// </summary>
        static StackPool<AbilityOrder> sAbilityOrderPool;

        /// <summary>
        /// Source of the IDs the reserved orders carry; restarted with the order pool so a session
        /// numbers its orders from 1 the same way on every machine.
        /// </summary>
        static int sLastAbilityOrderID;

        public AbilityOrdersAttributes Attributes {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mAttributes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
                mAttributes = value;
            }
        }

        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public AbilityOrdersComponent() {
            // Both lists are made once per pooled instance and only cleared on release, so their
            // storage is reused.
            OrderQueue = new Collection<AbilityOrder>(kExpectedOrderCount);
            ActiveOrderStack = new Collection<AbilityOrder>(kExpectedActiveOrderCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static new void InitializePooledComponentID(EntitySystem<Sim> entitySystem, PoolManager componentPools) {
            // The component pool comes first, then the order pool, which also restarts order IDs.
            PooledComponentBase<Sim, AbilityOrdersComponent>.InitializePooledComponentID(entitySystem, componentPools);
            InitializeAbilityOrderPool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static new void ShutdownPooledComponentID() {
            // Shutdown runs in the reverse order of initialisation, so the order pool goes first.
            ShutdownAbilityOrderPool();
            PooledComponentBase<Sim, AbilityOrdersComponent>.ShutdownPooledComponentID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrdersComponent Reserve(AbilityOrdersAttributes attributes) {
            // The attributes supply MaxNumberOfQueuedOrders and the default goal provider that the
            // processor reads.
            AbilityOrdersComponent component = Reserve();
            component.Attributes = attributes;
            component.ExecutionState = AbilityOrdersExecutionState.ExecutingAutomaticGoal;
            return component;
        }

        /// <summary>
        /// The orders themselves are shared with the other casters of their activation group, so
        /// they are not released here: the processor takes each entity off its orders first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased() {
            mAttributes = null;
            OrderQueue.Clear();
            ActiveOrderStack.Clear();
            ExecutionState = AbilityOrdersExecutionState.ExecutingAutomaticGoal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum() {
            // A multiply-by-31 fold, done unchecked so that overflow wraps instead of throwing.
            // Each count goes in before its list's IDs, so the same IDs split differently between
            // queue and stack give a different sum. With both lists empty, the result is the
            // state's numeric value times 961 (31 × 31).
            unchecked {
                int checksum = (int)ExecutionState;
                checksum = checksum * 31 + OrderQueue.Count;
                for (int i = 0, iend = OrderQueue.Count; i < iend; ++i) {
                    checksum = checksum * 31 + OrderQueue[i].AbilityOrderID.GetChecksum();
                }
                checksum = checksum * 31 + ActiveOrderStack.Count;
                for (int i = 0, iend = ActiveOrderStack.Count; i < iend; ++i) {
                    checksum = checksum * 31 + ActiveOrderStack[i].AbilityOrderID.GetChecksum();
                }
                return checksum;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InitializeAbilityOrderPool() {
            sAbilityOrderPool = new StackPool<AbilityOrder>(kAbilityOrderPoolSize, kAbilityOrderPoolGrowth);
            // Restarting the counter here gives the first order reserved after each initialisation
            // the ID 1.
            sLastAbilityOrderID = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShutdownAbilityOrderPool() {
            sAbilityOrderPool = null;
        }

        /// <summary>
        /// Takes an order from the shared static pool; it must go back through ReleaseAbilityOrder,
        /// not be dropped, or the pool keeps growing. The order gets a new ID and the command's
        /// commander, ability, targets and fulfilment callback; the processor lists the casters it
        /// is issued to.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityOrder ReserveAbilityOrder(
            AbilityCommandRecord abilityCommandRecord,
            Entity<Sim> activationGroupOwner
        ) {
            AbilityOrder abilityOrder = sAbilityOrderPool.Reserve();
            // Pre-increment: the counter starts at 0, so the first ID handed out is 1. IDs are not
            // reused while the counter runs, which lets holders of an ID tell a reused order
            // object apart.
            abilityOrder.AbilityOrderID = new ID<IAbilityOrderID>(++sLastAbilityOrderID);
            abilityOrder.IssuingCommander = abilityCommandRecord.IssuingCommander;
            abilityOrder.Ability = abilityCommandRecord.Ability;
            abilityOrder.ActivationGroupOwner = activationGroupOwner;
            abilityOrder.OnAbilityOrderFulfilled = abilityCommandRecord.OnAbilityOrderFulfilled;
            // The command's targets are copied into the order, so the order keeps them after the
            // command record is cleared and pooled again.
            abilityOrder.Targets.AddRange(abilityCommandRecord.Targets);
            // None means no outcome yet; the processor treats any other value as the order being
            // complete.
            abilityOrder.CompletedStatus = AbilityOrderFulfillmentStatus.None;
            return abilityOrder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseAbilityOrder(AbilityOrder abilityOrder) {
            // The order's own Release runs first, then the order goes back to the shared pool.
            abilityOrder.Release();
            sAbilityOrderPool.Release(abilityOrder);
        }

    }
}
