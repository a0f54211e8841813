// Stands in for the absent engine: usage markers on event classes; no effect here.
using System;

namespace Carbon.Core.Events
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExternalEventUsageAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SynchronousEventUsageAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FullyAppliedProcessAttribute : Attribute
    {
    }
}
