// Stands in for the absent engine: marks a member as part of the simulation's state image.
using System;

namespace Carbon.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ImageAttribute : Attribute
    {
    }
}
