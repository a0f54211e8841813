// Stands in for the absent engine: marks an event's state as shareable with the host (no simulation effect).
using System;

namespace Carbon.Core.Attributes
{
    public enum eSmartProcessor
    {
        Continue,
    }

    public enum eFrameHashed
    {
        False,
    }

    public enum ePropertyHashed
    {
        True,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ShareableSimulationStateAttribute : Attribute
    {
        public ShareableSimulationStateAttribute(eSmartProcessor processor, eFrameHashed frameHashed, ePropertyHashed propertyHashed)
        {
        }
    }
}
