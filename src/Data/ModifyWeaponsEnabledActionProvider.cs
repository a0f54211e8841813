using System;
using Carbon.Core;
using Carbon.Attributes;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Creates a modify weapon enabled action
    /// </summary>
    [AttributeType]
    public sealed class ModifyWeaponsEnabledActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Defaults to false, so a new provider creates actions that disable weapons until this is
        /// changed.
        /// </summary>
        private bool __setWeaponsEnabled;
        /// <summary>
        /// Optional: the editor text says that leaving it blank affects every weapon on the
        /// principal.
        /// </summary>
        private Reference<TagsAttributes> __tagsAttributes;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyWeaponsEnabledActionProvider"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModifyWeaponsEnabledActionProvider()
        {
        }

        /// <summary>
        /// Gets or sets the state of weapons to define when running action, true: weapon is enabled false: weapon is disabled
        /// </summary>
        [PropertyMetadata(true, "Set Weapons Enabled", "Action Settings", "Set the state of the weapons - True turns on weapons, False turns off weapons.")]
        public bool SetWeaponsEnabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __setWeaponsEnabled;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __setWeaponsEnabled = value;
        }

        /// <summary>
        /// Gets or sets the weapon tags to select weapons that need to be changed.
        /// </summary>
        [PropertyMetadata(true, "Tags Attributes", "Action Settings", "Weapons with the tags of this tags attributes will be modified. If this is left blank, then ALL weapons on the principal will be modified.")]
        public Reference<TagsAttributes> TagsAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => __tagsAttributes;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => __tagsAttributes = value;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ModifyWeaponsEnabledAction(this);
        }
    }
}
