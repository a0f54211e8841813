/*
 * Editor-facing provider for an action that removes an entity, storing how the removal is done and
 * building a RemoveEntityAction from itself.
 */
using Carbon.Attributes;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType]
    public sealed class RemoveEntityActionProvider : ActionProviderBase
    {
        /// <summary>
        /// RemoveMethod holds the enum's default value until it is set.
        /// </summary>
        [PropertyMetadata(true, "Remove Method", "Action Settings", "How the entity is removed.")]
        public DespawnMethod RemoveMethod { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RemoveEntityActionProvider() : base() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action receives this provider, which holds RemoveMethod.
            return new RemoveEntityAction(this);
        }
    }
}
