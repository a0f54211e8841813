/*
 * Declares MPFlowAttributes as its own attribute type with an empty constructor, adding no fields
 * or behavior to FlowAttributesBase.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class MPFlowAttributes : FlowAttributesBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MPFlowAttributes() { }
    }
}
