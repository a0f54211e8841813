// Stands in for the absent engine: marks a component class for the engine's code generation; no effect here.
using System;

namespace Carbon.Core.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EntityComponentAttribute : Attribute
    {
        public bool GenerateBackingClass { get; set; }
    }
}
