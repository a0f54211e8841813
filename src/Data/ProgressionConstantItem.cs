/*
 * Adds nothing to ProgressionItem; its buffs aggregate exactly as the base defines.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ProgressionConstantItem : ProgressionItem
    {
    }
}
