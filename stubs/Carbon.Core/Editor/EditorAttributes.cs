// Stands in for the absent engine: attributes read by the data editor (no effect on the simulation).
using System;

namespace Carbon.Core.Editor
{
    public enum UniqueElementOptions
    {
        UniqueEntityFull,
    }

    public enum AttributeDependencyOptions
    {
        RequiredByAllReferrers,
    }

    public enum EntityUsage
    {
        None,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ComponentTypeAttribute : Attribute
    {
        public ComponentTypeAttribute(Type componentType)
        {
            ComponentType = componentType;
        }

        public Type ComponentType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UniqueElementAttribute : Attribute
    {
        public UniqueElementAttribute(UniqueElementOptions options)
        {
            Options = options;
        }

        public UniqueElementOptions Options { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class EditorAttribute : Attribute
    {
        public EditorAttribute(Type editorType, Type baseType)
        {
            EditorType = editorType;
            BaseType = baseType;
        }

        public Type EditorType { get; }

        public Type BaseType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditorConfigurationAttribute : Attribute
    {
        public string Description { get; set; }

        public EntityUsage EntityUsage { get; set; }

        public bool ValidAIEntity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DependencyCheckAttribute : Attribute
    {
        public DependencyCheckAttribute(Type dependency, AttributeDependencyOptions options)
        {
            Dependency = dependency;
            Options = options;
        }

        public Type Dependency { get; }

        public AttributeDependencyOptions Options { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommanderGameModeSettingAttribute : Attribute
    {
        public bool SupportsHumanCommanders { get; set; }

        public bool SupportsAICommanders { get; set; }
    }
}
