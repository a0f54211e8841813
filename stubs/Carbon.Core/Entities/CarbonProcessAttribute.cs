// Stands in for the absent engine: marks a method for the engine's code generation; no effect here.
using System;

namespace Carbon.Core.Entities
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class CarbonProcessAttribute : Attribute
    {
        public string CustomName { get; set; }
        public bool GenerateDataExtension { get; set; }
    }
}
