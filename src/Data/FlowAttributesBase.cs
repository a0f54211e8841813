/*
 * Holds the list of level references a flow offers, shared by every flow type through the abstract
 * base; the single-player flow adds nothing to it.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    public abstract class FlowAttributesBase : ObjectBase
    {
        Reference<LevelAttributes>[] m_Levels;
        [PropertyMetadata(true, "Available Maps", "Maps", "The list of maps available in this flow")]
        public Reference<LevelAttributes>[] Levels
        {
            get { return m_Levels; }
            set { m_Levels = value; }
        }
    }

    [AttributeType]
    public sealed class SPFlowAttributes : FlowAttributesBase
    {
    }
}
