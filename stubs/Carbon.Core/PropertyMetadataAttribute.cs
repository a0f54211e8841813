// Stands in for the absent engine: editor metadata of a data property (no effect on the simulation).
using System;

namespace Carbon.Core
{
    // Data classes of several generations name the constructor arguments differently. C# forbids two
    // constructors that differ only in parameter names, so the generations whose signatures would
    // collide take some arguments as object (their callers pass string constants); a positional call
    // always picks the first constructor, whose parameters are all strings.
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PropertyMetadataAttribute : Attribute
    {
        public PropertyMetadataAttribute()
        {
        }

        public PropertyMetadataAttribute(bool isRequired = false, string propertyName = null, string category = null, string description = null)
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

        public PropertyMetadataAttribute(bool required, object displayName, object displayGroupName, object tooltip)
            : this((string)displayName, (string)displayGroupName, (string)tooltip)
        {
            IsRequired = required;
        }

        public PropertyMetadataAttribute(bool required, string displayName, string category, object description)
            : this(required, displayName, category, (string)description)
        {
        }

        public PropertyMetadataAttribute(bool editable, string displayName, object category, object description)
            : this(false, displayName, (string)category, (string)description)
        {
        }

        public PropertyMetadataAttribute(bool enableAnimation, object name, string category, string description)
            : this(false, (string)name, category, description)
        {
        }

        public PropertyMetadataAttribute(bool userFacing, object name, string category, object description)
            : this(false, (string)name, category, (string)description)
        {
            Expose = userFacing;
        }

        // Every other named form; each caller sets a few of these.
        public PropertyMetadataAttribute(
            string displayName = null, string category = null, string description = null, string group = null,
            string name = null, string label = null, string keyName = null, string friendly_name = null,
            string categoryName = null, string groupName = null, string subCategory = null,
            string shortDescription = null, string dataTipText = null, string tooltip = null, string tool_tip = null,
            string editor_readonly = null, bool isRequired = false, bool exposed = false, bool display = false,
            bool isUserVisible = false, bool editor_visible = false, bool isAnimatable = false, bool serialized = false,
            bool isEditable = false, bool isEditableAtDesignTime = false)
        {
            Name = displayName ?? name ?? label ?? keyName ?? friendly_name;
            Category = category ?? categoryName;
            Group = group ?? groupName ?? subCategory;
            Description = description ?? shortDescription ?? dataTipText ?? tooltip ?? tool_tip;
            IsRequired = isRequired;
            Expose = exposed || display || isUserVisible || editor_visible;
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
