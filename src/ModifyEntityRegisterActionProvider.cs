using System;
using System.Diagnostics;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using JetBrains.Annotations;

namespace Carbon.Simulation
{
    /// <summary>
    /// Default implementation of an action that will apply the principal entity to a registry.
    /// </summary>
    [AttributeType]
    public class ModifyEntityRegisterActionProvider : EntityAccessoryActionProviderBase
    {
        /// <summary>
        /// Describes the register that this action takes for deregisteringing.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Register", "Action Settings", "The Register key that will attempt to deregister the registered Entity.")]
        public Reference<EntityRegistryKeyAttributes> Register
        {
            get
            {
                // A required reference; CreateAction asserts on it in debug builds only.
                return mRegister;
            }
            set
            {
                mRegister = value;
            }
        }

        /// <summary>
        /// Describes how the Entity is supposed to be applied to the register.
        /// </summary>
        [PropertyMetadata(true, "RegisterModification", "Action Settings", "How the Entity is supposed to be applied to the register.  ADD adds the entity to the register, REMOVE removes the entity from the register.")]
        public ModificationOperation RegisterModification
        {
            get
            {
                // The default is the enum's zero value, whatever operation that names.
                return mModificationOperation;
            }
            set
            {
                mModificationOperation = value;
            }
        }

        /// <inheritdoc />
        protected override ActionBase CreateAction()
        {
            // Debug.Assert is compiled out of release builds, so a missing register reaches
            // Allocate there unchecked.
            Debug.Assert(mRegister.IsNotNull(), "Must set the register to use with this action!");
            // The action reads the register and the operation from this provider.
            return new ModifyEntityRegisterAction(this);
        }

        #region Member Variables

        /// <summary>
        /// The definition of the entity register that will attempt to apply the principal entity to.
        /// </summary>
        private Reference<EntityRegistryKeyAttributes> mRegister = null;

        /// <summary>
        /// Describes the modification operation that should be applied to the register.
        /// </summary>
        private ModificationOperation mModificationOperation = default;

        #endregion
    }
}
