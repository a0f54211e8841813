// Stands in for the absent engine: editor metadata of a data property (no effect on the simulation).
using System;

namespace Carbon.Core
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PropertyMetadataAttribute : Attribute
    {
        public PropertyMetadataAttribute()
        {
        }

        public PropertyMetadataAttribute(bool isRequired, string propertyName = null, string category = null, string description = null)
        {
            IsRequired = isRequired;
            Name = propertyName;
            Category = category;
            Description = description;
        }

        public PropertyMetadataAttribute(string displayName, string displayGroupName, string tooltip)
        {
            Name = displayName;
            Group = displayGroupName;
            Description = tooltip;
        }

        public bool IsRequired { get; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string Group { get; set; }

        public string Description { get; set; }

        public bool MustOverride { get; set; }

        public bool Expose { get; set; }

        public bool DisplayInPropertyPanel { get; set; }
    }
}
