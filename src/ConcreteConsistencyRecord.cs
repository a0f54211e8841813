using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using Carbon.Core;

namespace Carbon.Simulation
{
    /// <summary>
    /// Base implementation of a <see cref="IConsistencyRecord"/>.  Manages shared activities like maintaining the frame
    /// number and certain response calls.
    /// </summary>
    public abstract class ConcreteConsistencyRecord : IConsistencyRecord
    {
        /// <summary>
        /// Gets the aggregate checksum of the consistency record.  Can be called anytime between <see cref="ConcreteConsistencyRecord.BeginSection"/>
        /// and <see cref="IConsistencyRecord.Write"/>.
        /// </summary>
        public abstract Int32 ConsistencyChecksum { get; }

        /// <inheritdoc cref="IConsistencyRecord.FrameNumber"/>
        public SimFrameNumber FrameNumber { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(SimFrameNumber frameNumber)
        {
            // Set before OnInitialize so a subclass hook that reads FrameNumber sees the new
            // frame, not the one from the record's previous pooled use.
            FrameNumber = frameNumber;
            // The base keeps no state beyond the frame number, so all per-frame reset work belongs
            // in this hook.
            this.OnInitialize();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // FrameNumber is left as it is here; only subclass state is reset, and the next
            // Initialize overwrites the frame.
            this.OnClear();
        }

        /// <summary>
        /// Called when <see cref="Initialize"/> is called, allowing subclasses to perform their own setup logic.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnInitialize() { }

        /// <summary>
        /// Called when <see cref="Clear"/> is called, allowing subclasses to perform their own cleanup logic.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnClear() { }

        /// <inheritdoc cref="IConsistencyRecord.Write"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(StringBuilder stringBuilder)
        {
            // Top-level output starts with an empty indent; nested writers are expected to pass a
            // longer one down to their children.
            this.OnWrite(stringBuilder, "");
        }

        /// <summary>
        /// Writes the debugging output for the consistency record with a custom indent value.  Subclasses should
        /// override this to prepend the given indent to each line of their output.
        /// </summary>
        /// <param name="stringBuilder">The string builder to write to.</param>
        /// <param name="indent">The indentation to write to.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnWrite(StringBuilder stringBuilder, String indent) { }

        /// <summary>
        /// Pushed a named section onto the hierarchy.
        /// </summary>
        /// <param name="sectionName">The name of the section</param>
        public abstract void BeginSection(Name sectionName);

        /// <summary>
        /// Pops a named section from the hierarchy.
        /// </summary>
        /// <param name="sectionName">The name of the section.</param>
        public abstract void EndSection(Name sectionName);

        /// <summary>
        /// Adds multiple pieces of data to the hierarchy.
        /// </summary>
        /// <param name="name">The name of the element.</param>
        /// <param name="value">The element value.</param>
        public abstract void AddElement(Name name, Int32 value);

        /// <summary>
        /// Indicates an empty section was skipped.
        /// </summary>
        /// <param name="name">The name of the empty section.</param>
        public abstract void NoOp(Name name);
    }
}
