using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// What the ability states share: beginning a cast, and taking pooled states from and
    /// returning them to the ability state pools that the abilities processor keeps.
    /// </summary>
    public static class AbilityUtility
    {
        /// <summary>
        /// The ability begins casting: the cast is announced to the abilities processor and the
        /// ability spends its cast time in a cast state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityStateBase BeginCasting(Entity<Sim> entity, AbilityStatePayload payload)
        {
            payload.EventBroadcaster.Post(CastAbilityEvent.GetEvent(entity, payload.Ability));

            // An ability with a facing policy turns its caster to its target as the cast begins.
            if (payload.Ability.Attributes.FacingPolicy != Data.AbilityFacingPolicy.None)
            {
                AbilitySimHelpers.TryMakeCasterFaceTarget(entity, AbilityHelpers.GetFirstTarget(entity, payload.Ability), payload.EventBroadcaster);
            }

            CastAbilityState castState = ReserveState<CastAbilityState>(payload.AbilityStatePools);
            castState.Setup(payload.Ability.Attributes.CastTime);
            return castState;
        }

        /// <summary>
        /// A pooled state of the given type, from the pool registered for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TState ReserveState<TState>(PoolManager abilityStatePools) where TState : AbilityStateBase
        {
            abilityStatePools.TryGetPool(out StackPool<TState> pool);
            return pool.Reserve();
        }

        /// <summary>
        /// Returns a pooled state, reset, to its pool; the shared singleton states are not pooled
        /// and are left alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseState(PoolManager abilityStatePools, AbilityStateBase state)
        {
            switch (state)
            {
                case UninitializedAbilityState uninitialized:
                    Release(abilityStatePools, uninitialized);
                    break;
                case CastAbilityState cast:
                    Release(abilityStatePools, cast);
                    break;
                case ActivatedAbilityState activated:
                    Release(abilityStatePools, activated);
                    break;
                case CooldownAbilityState cooldown:
                    Release(abilityStatePools, cooldown);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Release<TState>(PoolManager abilityStatePools, TState state) where TState : AbilityStateBase, IReleasable
        {
            state.Release();
            // A state released while its timer still runs comes back with none.
            state.ClearTimeRemaining();
            abilityStatePools.TryGetPool(out StackPool<TState> pool);
            pool.Release(state);
        }
    }
}
