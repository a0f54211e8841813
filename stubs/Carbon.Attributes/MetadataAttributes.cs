// Stands in for the absent engine: the attributes that describe game data types and their properties.
using System;

namespace Carbon.Attributes
{
    public enum BundleDatabase
    {
        Shared,
        Gameplay,
    }

    public enum TechTreeCategory
    {
        Entities,
        FrontEnd,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AttributeTypeAttribute : Attribute
    {
        public AttributeTypeAttribute(bool isEntityType = false, bool migratable = true, bool allowDerivation = true)
        {
            IsEntityType = isEntityType;
            Migratable = migratable;
            AllowDerivation = allowDerivation;
        }

        public bool IsEntityType { get; }

        public bool Migratable { get; }

        public bool AllowDerivation { get; }

        public bool RuntimeInstantiable { get; set; } = true;

        public BundleDatabase AssetBundle { get; set; }

        public bool OverridesAreNotAllowed { get; set; }

        public bool PrecacheRequired { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TechTreeSettingAttribute : Attribute
    {
        public TechTreeCategory Category { get; set; }

        public string Definition { get; set; }
    }

    // The database rejects an entry whose marked reference names nothing.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RequiredReferenceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RequiredStringAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValueRangeAttribute : Attribute
    {
        public double MinValue { get; set; } = double.MinValue;

        public double MaxValue { get; set; } = double.MaxValue;
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class InvasiveAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ImageAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ReferenceAttribute : Attribute
    {
        public bool AttributeBinding { get; set; }

        public int SortingPriority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class StreamableAssetTypePropertyAttribute : Attribute
    {
        public string AssetBundleSubPath { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AutocompletedEBPElementPropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AutocompletedPropertyPropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AutocompletedTypePropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RestrictedEnumViewAttribute : Attribute
    {
        public enum RestrictionType
        {
            Include,
            Whitelist = Include,
            LimitTo = Include,
            IncludeRange,
            Exclude,
            exclude = Exclude,
            Exclusion = Exclude,
            Exclusive = Exclude,
            Blacklist = Exclude,
            BlackList = Exclude,
            IsNot = Exclude,
            ExcludeRange,
        }

        public RestrictedEnumViewAttribute()
        {
        }

        public RestrictedEnumViewAttribute(RestrictionType restriction, Type enumType, params object[] values)
        {
            Restriction = restriction;
            EnumType = enumType;
            Values = values;
        }

        public RestrictionType Restriction { get; }

        public Type EnumType { get; }

        public object[] Values { get; }
    }

    public class MalformedAttributeException : Exception
    {
        public MalformedAttributeException(string path, string typeName, string message)
            : base($"{typeName} at '{path}': {message}")
        {
        }
    }
}
