/*
 * Gathers the typed entry points for applying a buff to an int, bool or Q64 Real value; each
 * forwards to BuffAttributes.Apply with the stack count. The three MethodInfos are looked up once
 * by exact parameter types, so AttributeBuffer can pick an overload from a member's runtime type
 * and call it through reflection. It also supplies the Precedence ordering for applied buffs and
 * the object-copy settings that buckets use.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class BuffUtilities
    {
        delegate int IntBuffDelegate(int value, BuffAttributes buff, int scalar);
        delegate bool BoolBuffDelegate(bool value, BuffAttributes buff, int scalar);
        delegate Real RealBuffDelegate(Real value, BuffAttributes buff, int scalar);

        /// <summary>
        /// Only public instance properties take part in copying.
        /// </summary>
        private const BindingFlags kBuffableBindingFlags = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// AttributeBuffer sorts with this, so buffs with lower Precedence are applied first.
        /// </summary>
        internal static IComparer<AppliedBuffEntry> BuffComparison = new FunctionBasedComparer<AppliedBuffEntry>(CompareBuffs);

        public static readonly ObjectMigrationCharacteristics kDefaultAttributeDuplicationCharacteristics = new ObjectMigrationCharacteristics { CopyProperties = true, PropertyBindingFlags = kBuffableBindingFlags };
        /// <summary>
        /// The same settings as the duplication variant, with MaintainClassReferences also set.
        /// </summary>
        public static readonly ObjectMigrationCharacteristics kDefaultAttributeMigrationCharacteristics = new ObjectMigrationCharacteristics { MaintainClassReferences = true, CopyProperties = true, PropertyBindingFlags = kBuffableBindingFlags };

        /// <summary>
        /// Resolved once during type initialization; the lookup needs the exact parameter types,
        /// and GetMethod returns null if no overload matches them.
        /// </summary>
        public static readonly MethodInfo kApplyIntBuff = typeof(BuffUtilities).GetMethod("ApplyBuff", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(int), typeof(BuffAttributes), typeof(int) }, null);
        public static readonly MethodInfo kApplyBoolBuff = typeof(BuffUtilities).GetMethod("ApplyBuff", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(bool), typeof(BuffAttributes), typeof(int) }, null);
        public static readonly MethodInfo kApplyRealBuff = typeof(BuffUtilities).GetMethod("ApplyBuff", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Real), typeof(BuffAttributes), typeof(int) }, null);

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int CompareBuffs(AppliedBuffEntry a, AppliedBuffEntry b)
        {
            return a.Buff.Precedence.CompareTo(b.Buff.Precedence);
        }

        //Apply buffs
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ApplyBuff(int value, BuffAttributes buff, int scalar)
        {
            return buff.Apply(value, scalar);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ApplyBuff(bool value, BuffAttributes buff, int scalar)
        {
            return buff.Apply(value, scalar);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Real ApplyBuff(Real value, BuffAttributes buff, int scalar)
        {
            return buff.Apply(value, scalar);
        }
        #endregion
    }
}
