// Stands in for the absent engine: marks an event as state that the host may share, with how it is hashed.
using System;

namespace Carbon.Core.Attributes
{
    public enum eSmartProcessor
    {
        Continue
    }

    public enum eFrameHashed
    {
        False
    }

    public enum ePropertyHashed
    {
        True
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ShareableSimulationStateAttribute : Attribute
    {
        public ShareableSimulationStateAttribute(eSmartProcessor smartProcessor, eFrameHashed frameHashed, ePropertyHashed propertyHashed) { }
    }
}
