// Stands in for the absent engine: the host's wall clock and a pooled-component registration hint.
using System;

namespace Carbon.Core
{
    public interface IClock
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterPooledComponentAttribute : Attribute
    {
        public RegisterPooledComponentAttribute(int instanceCapacityHint)
        {
            InstanceCapacityHint = instanceCapacityHint;
        }

        public int InstanceCapacityHint { get; }
    }
}
