namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core;
    using Network;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Attributes to describe a race flow
    /// </summary>
    [AttributeType]
    public sealed class DebugSPFlowAttributes : FlowAttributesBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DebugSPFlowAttributes" /> class.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public DebugSPFlowAttributes()
            : base()
        { }
    }
}
