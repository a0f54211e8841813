namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core;
    using Network;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Attribute to describe a cooperative race flow
    /// </summary>
    [AttributeType]
    public sealed class CoopFlowAttributes : FlowAttributesBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CoopFlowAttributes" /> class.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public CoopFlowAttributes()
            : base()
        { }
    }
}
