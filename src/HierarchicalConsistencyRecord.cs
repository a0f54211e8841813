using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Concrete implementation of a consistency record that stores a checksum and optional debugging information.
    /// </summary>
    internal sealed class HierarchicalConsistencyRecord : ConcreteConsistencyRecord
    {
        #region Classes/Structs

        /// <summary>
        /// Hierarchy builder for <see cref="HierarchicalConsistencyRecord.mHierarchy"/>.
        /// </summary>
        private sealed class ConsistencyHierarchyBuilder : HierarchyBuilder<Checksum>
        {
            #region Fields

            /// <summary>
            /// The maximum number of sections nested in a consistency check.
            /// </summary>
            private const Int32 kMaxSections = 100;

            /// <summary>
            /// The aggregate checksum.
            /// </summary>
            public Int32 AggregateChecksum;

            /// <summary>
            /// The index of the innermost open section.
            /// </summary>
            private Int32 mTopIndex;

            #endregion

            /// <summary>
            /// Adds an integer element to the checksum.
            /// </summary>
            /// <param name="value"></param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Add(Int32 value)
            {
                // The innermost section's stored data is written through DataAt.
                this.DataAt(mTopIndex).Add(value);
            }
            
            /// <inheritdoc />
            [MethodImpl(MethodImplOptions.NoInlining)]
            [SuppressMessage("ReSharper", "UnusedParameter.Global")]
            protected override void OnPushSection(Int32 entering, Int32 parent) { mTopIndex = entering; }
            
            /// <inheritdoc />
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected override void OnPopSection(Int32 leaving, Int32 parent)
            {
                // The field is copied into a local because AddToAndReset takes a ref and a field
                // of this builder is handed back afterwards.
                Int32 aggregateChecksum = this.AggregateChecksum;
                // Folding the leaving section into the aggregate and resetting it means each
                // section counts once, when it is popped; an unpopped section never reaches
                // ConsistencyChecksum.
                this.DataAt(leaving).AddToAndReset(ref aggregateChecksum);
                this.AggregateChecksum = aggregateChecksum;
                mTopIndex = parent;
            }
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override Int32 ConsistencyChecksum { [MethodImpl(MethodImplOptions.NoInlining)] get => mHierarchy.AggregateChecksum; }

        #endregion

        #region Overrides

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClear()
        {
            // Clearing the hierarchy resets section data, which lets a pooled record be reused for
            // another frame.
            mHierarchy.Clear();
            mHierarchy.AggregateChecksum = 0;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void BeginSection(Name sectionName)
        {
            // The slot is pushed with a default value and then named through DataAt, so the stored
            // entry itself carries the name.
            Int32 startIndex = mHierarchy.Push(default);
            mHierarchy.DataAt(startIndex).Name = sectionName;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void EndSection(Name sectionName)
        {
            // The section name is not checked against the one pushed; pops follow push order, so
            // Begin and End calls must nest exactly.
            mHierarchy.Pop();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AddElement(Name name, Int32 value)
        {
            // The element name is dropped; only the value enters the checksum.
            mHierarchy.Add(value);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void NoOp(Name name)
        {
            // The no-op count is held apart from the hierarchy and never reaches
            // ConsistencyChecksum.
            mNoOpChecksum++;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HierarchicalConsistencyRecord() { }

        #endregion

        #region Hooks

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(StringBuilder stringBuilder, String indent)
        {
            // The indent is ignored here; the hierarchy writes its own layout.
            mHierarchy.Describe(stringBuilder);
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// The frame number that this record is representing.
        /// </summary>
        private SimFrameNumber mFrameNumber;
        
        /// <summary>
        /// The builder for the hierarchy.
        /// </summary>
        private ConsistencyHierarchyBuilder mHierarchy = new ConsistencyHierarchyBuilder();

        /// <summary>
        /// A running checksum of the number of no-ops that went into the check.
        /// </summary>
        private Int32 mNoOpChecksum = 0;
        
        #endregion
    }
}
