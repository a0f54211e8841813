/*
 * Wraps two StackPools, one for status effect stacks and one for status effects. Both pools are
 * initialized together and shut down together with Shutdown(true). Each reserve falls back to
 * constructing a new object when the pool returns null. The release methods hand an object back to
 * the pool passed in and do no reset of their own.
 */
using Carbon.Audio;
using Carbon.Core.Pooling;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class StatusEffectHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePools(StackPool<StatusEffectStack> stackPool, StackPool<StatusEffect> statusEffectPool)
        {
            stackPool.Initialize();
            statusEffectPool.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPools(StackPool<StatusEffectStack> stackPool, StackPool<StatusEffect> statusEffectPool)
        {
            stackPool.Shutdown(true);
            statusEffectPool.Shutdown(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StatusEffectStack ReserveStatusEffectStack(StackPool<StatusEffectStack> stackPool, StatusEffectAttributes attributes, Entity<Sim> sourceCommander)
        {
            // Reserve can return null. The check below replaces that case with a new stack, so
            // callers never receive null.
            StatusEffectStack result = stackPool.Reserve();

            if (result == null)
                result = new StatusEffectStack(attributes, sourceCommander);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseStatusEffectStack(StackPool<StatusEffectStack> stackPool, StatusEffectStack stack)
        {
            stackPool.Release(stack);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StatusEffect ReserveStatusEffect(StackPool<StatusEffect> statusEffectPool, StatusEffectAttributes attributes)
        {
            var result = statusEffectPool.Reserve();

            // ?? gives the same fallback as for stacks: a new StatusEffect whenever Reserve
            // returns null.
            return result ?? new StatusEffect(attributes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseStatusEffect(StackPool<StatusEffect> statusEffectPool, StatusEffect statusEffect)
        {
            statusEffectPool.Release(statusEffect);
        }

    }
}
