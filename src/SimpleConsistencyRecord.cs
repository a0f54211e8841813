using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Concrete implementation of a consistency record that stores a checksum and optional debugging information.
    /// </summary>
    internal sealed class SimpleConsistencyRecord : ConcreteConsistencyRecord
    {
        #region Properties

        /// <inheritdoc />
        public override Int32 ConsistencyChecksum { [MethodImpl(MethodImplOptions.NoInlining)] get => mAggregateChecksum; }

        #endregion
        
        #region Overrides

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClear()
        {
            // Resetting the sum on Clear lets a pooled record start its next frame from zero.
            mAggregateChecksum = 0;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void BeginSection(Name sectionName) { }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void EndSection(Name sectionName) { }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AddElement(Name name, Int32 value)
        {
            // A plain Int32 sum wraps on overflow in the default unchecked context, and element
            // order does not change the result.
            mAggregateChecksum += value;
        }
        
        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void NoOp(Name name) { }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimpleConsistencyRecord() { }

        #endregion

        #region Member Variables

        /// <summary>
        /// The running aggregate checksum for this frame.
        /// </summary>
        private Int32 mAggregateChecksum;
        
        #endregion
    }
}
