/*
 * Presents one target as a target provider: GetNext yields the stored target once, then reports
 * false until Reset rewinds the cursor. Because this is a struct, each copy carries its own
 * cursor. Equality and the hash look only at the target, never at the cursor. Explicit conversions
 * move between a target and its provider.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public struct SingleTargetProvider<TEntity> : ITargetProvider<TEntity>, IEquatable<SingleTargetProvider<TEntity>> where TEntity : EntityType
    {
        #region Static Values

        /// <summary>
        /// The default value: its target is the default Target&lt;TEntity&gt; and its cursor is
        /// zero.
        /// </summary>
        public static readonly SingleTargetProvider<TEntity> None;

        #endregion Static Values
        
        #region Fields

        private readonly Target<TEntity> mTarget;
        /// <summary>
        /// Cursor: 0 before the target is handed out and 1 after; GetNext and Reset only ever
        /// produce these two values.
        /// </summary>
        private int mEnumerationIndex;
        
        #endregion Fields

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SingleTargetProvider(Entity<TEntity> entity)
        {
            // Target<TEntity>.Create turns the entity into a target, and the cursor starts at zero
            // so the first GetNext returns it.
            mTarget = Target<TEntity>.Create(entity);
            mEnumerationIndex = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SingleTargetProvider(Target<TEntity> target)
        {
            mTarget = target;
            mEnumerationIndex = 0;
        }
        
        #endregion Constructors

        #region ITargetProvider<TEntity> Members

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetNext(out Target<TEntity> target)
        {
            // Example: on a fresh provider the first call returns true with the target, the second
            // returns false with Target<TEntity>.None, and so does each later call until Reset.
            if (mEnumerationIndex == 0)
            {
                target = mTarget;
                ++mEnumerationIndex;
                return (true);
            }

            target = Target<TEntity>.None;
            return (false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            mEnumerationIndex = 0;
        }

        #endregion

        #region Conversions

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator Target<TEntity>(SingleTargetProvider<TEntity> targetProvider)
        {
            // Only the target is carried across, so the cursor is lost; converting back gives a
            // provider whose cursor is at zero.
            return (targetProvider.mTarget);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator SingleTargetProvider<TEntity>(Target<TEntity> target)
        {
            return (new SingleTargetProvider<TEntity>(target));
        }

        #endregion
        
        #region Equality

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // A boxed provider compares by its target, and a boxed Target<TEntity> also counts as
            // equal when it holds the same target, so this overload accepts either type.
            return (obj is SingleTargetProvider<TEntity> provider
                    && this == provider
                    || obj is Target<TEntity> target
                    && new SingleTargetProvider<TEntity>(target) == this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // The hash comes only from the target, which agrees with equality ignoring the
            // cursor.
            return mTarget.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(SingleTargetProvider<TEntity> other)
        {
            // The cursor is left out, so a provider that has already yielded its target still
            // equals a fresh one for the same target.
            return (mTarget == other.mTarget);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(SingleTargetProvider<TEntity> lhs, SingleTargetProvider<TEntity> rhs)
        {
            return (lhs.mTarget == rhs.mTarget);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(SingleTargetProvider<TEntity> lhs, SingleTargetProvider<TEntity> rhs)
        {
            return (lhs.mTarget != rhs.mTarget);
        }

        /// <summary>
        /// Obsolete with error set to true makes any comparison with a nullable provider a compile
        /// error; these bodies only give the fixed results the messages state.
        /// </summary>
        [Obsolete("The result of the expression is always 'false' since a value of type 'SingleTargetProvider' is never equal to 'null'", true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(SingleTargetProvider<TEntity> a, SingleTargetProvider<TEntity>? b)
        {
            return (false);
        }

        [Obsolete("The result of the expression is always 'true' since a value of type 'SingleTargetProvider' is never equal to 'null'", true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(SingleTargetProvider<TEntity> a, SingleTargetProvider<TEntity>? b)
        {
            return (true);
        }

        [Obsolete("The result of the expression is always 'false' since a value of type 'SingleTargetProvider' is never equal to 'null'", true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(SingleTargetProvider<TEntity>? a, SingleTargetProvider<TEntity> b)
        {
            return (false);
        }

        [Obsolete("The result of the expression is always 'true' since a value of type 'SingleTargetProvider' is never equal to 'null'", true)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(SingleTargetProvider<TEntity>? a, SingleTargetProvider<TEntity> b)
        {
            return (true);
        }

        #endregion Equality
    }
}
