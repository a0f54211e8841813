/*
 * Declares an empty blueprint element type that adds no fields or behavior.
 */
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class DropOffAttributes : EntityBlueprintElement
    {
    }
}
