/*
 * Keeps per-owner registries of entities and changes them in response to two events handled on the
 * entity process. OnInitialize sets up the pooled registry collection component and adds both
 * handlers; OnShutdown removes the handlers, shuts the pool down and only then drops the process.
 * A ModifyEntityRegistryEvent adds or removes one entity through TryRegister or TryDeregister,
 * while a RequestRegisteredEntityEvent takes one entity out and passes it to the request's
 * callback. Every handler first finds or creates the owner's collection, then looks the registry
 * up by key, and each change posts an EntityRegistryModifiedEvent. DoProcess does no work each
 * tick.
 */
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using Carbon.Utilities;

namespace Carbon.Simulation
{
    //--------------------------------------------------------------------------
    //-- EntityRegistryProcessor                                              --
    //--------------------------------------------------------------------------
    /// <summary>
    /// Handles registering and deregistering entities from entity registries.
    /// </summary>
    public class EntityRegistryProcessor : SimProcessorBase, IUse<RequirementValidator<Sim>>
    {
        //--------------------------------------------------------------------------
        //-- Private Members                                                  --
        //--------------------------------------------------------------------------
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        /// <summary>
        /// Set by the service host through IUse.Bind and passed on to CanRegister; it stays null
        /// until a bind happens.
        /// </summary>
        private RequirementValidator<Sim> mRequirementValidator;

        //----------------------------------------------------------------------
        //-- SimProcessorBase Methods                                         --
        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // All registry changes come from the event handlers, so there is nothing to do per
            // tick.
            return;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            // Get command lookups needed across processor calls
            mEntityProcess = entityProcess;

            // The registry collection component and its registries are pooled
            EntityRegistryCollection<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            // Add event listeners
            mEntityProcess.AddHandler<RequestRegisteredEntityEvent>(OnRequestRegisteredEntityEvent);
            // The same handler methods are removed in OnShutdown.
            mEntityProcess.AddHandler<ModifyEntityRegistryEvent>(OnModifyEntityRegistryEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess.RemoveHandler<RequestRegisteredEntityEvent>(OnRequestRegisteredEntityEvent);
            mEntityProcess.RemoveHandler<ModifyEntityRegistryEvent>(OnModifyEntityRegistryEvent);
            // Runs after both handlers are removed, so no event can reserve a collection once the
            // pools are gone.
            EntityRegistryCollection<Sim>.ShutdownPooledComponentID();

            base.OnShutdown(entityProcess);

            // Cleared last, because the RemoveHandler calls above still go through it.
            mEntityProcess = null;
        }

        //--------------------------------------------------------------------------
        //-- Event Handlers Methods                                               --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRequestRegisteredEntityEvent(RequestRegisteredEntityEvent ev)
        {
            // The requested entity is taken out of the registry, from the end the request mode
            // names (see RequestRegisteredMode), and handed to the requester; an empty registry
            // hands back nothing.
            EntityRegistry<Sim> entityRegistry;
            // Even a request creates a collection for an owner that has none yet.
            var registryCollection = GetOrAddEntityRegistryCollection(ev.RegisterOwner);
            // The key has to equal the Key.Target of one of the owner's configured entries; if
            // none matches, an error is logged and the request ends without calling ev.OnRequest.
            if (registryCollection.Registries.TryGetValue(ev.Registry, out entityRegistry) == false)
            {
                FOWLog.Error("Could not find an entity registry for '{0}' in attached into '{1}', aborting", ev.Registry, ev.RegisterOwner);
                return;
            }
            var registeredEntities = entityRegistry.RegisteredEntities;
            if (registeredEntities.Count == 0)
            {
                // No Deregistered event is posted and the callback is not called.
                return;
            }
            // With Count 3, FirstInRegistry picks index 0, and any other mode picks index 2, the
            // last one.
            int index = ev.RequestMode == RequestRegisteredMode.FirstInRegistry ? 0 : registeredEntities.Count - 1;
            Entity<Sim> requestedEntity = registeredEntities[index];
            // Removed before the event is posted and the callback runs, so both see the registry
            // without this entity.
            registeredEntities.RemoveAt(index);

            // Let the entity know it's no longer registered
            mEntityProcess.Post(EntityRegistryModifiedEvent<Sim>.GetEvent(ev.RegisterOwner, ev.Registry, requestedEntity, RegistryModification.Deregistered));
            ev.OnRequest(requestedEntity);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnModifyEntityRegistryEvent(ModifyEntityRegistryEvent ev)
        {
            // ModificationOperation.Invalid is the value a released event is reset to, so it lands
            // in the default branch and is logged.
            switch (ev.RegistryModifier)
            {
            case ModificationOperation.Add:
                OnRegisterEntity(ev);
                break;

            case ModificationOperation.Remove:
                OnDeregisterEntity(ev);
                break;

            default:
                FOWLog.Error("Event addressed to {0} has invalid modifier {1}", ev.RegisterOwner.EntityId, ev.RegistryModifier);
                break;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRegisterEntity(ModifyEntityRegistryEvent ev)
        {
            // The result of TryRegister is not used; a failure shows up only as a logged error or
            // as a missing Registered event.
            TryRegister(ev.RegisterOwner, ev.Registry, ev.RegistrationEntity);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDeregisterEntity(ModifyEntityRegistryEvent ev)
        {
            TryDeregister(ev.RegisterOwner, ev.Registry, ev.RegistrationEntity);
        }

        //--------------------------------------------------------------------------
        //-- Private Methods                                                      --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanRegister(EntityRegistry<Sim> register, Entity<Sim> entityToRegister, RequirementValidator<Sim> validator)
        {
            // The validator may be null while the service is unbound; it is passed on unchanged.
            return EntityRegistryHelpers.PassesRegisterPrerequisites(register, entityToRegister, validator);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryRegister(Entity<Sim> registerOwner, EntityRegistryKeyAttributes registerKey, Entity<Sim> entityToRegister)
        {
            // Get register from collection
            EntityRegistry<Sim> entityRegistry;
            var registryCollection = GetOrAddEntityRegistryCollection(registerOwner);
            // A key that isn't among the owner's configured registries is logged and the entity is
            // not added.
            if(registryCollection.Registries.TryGetValue(registerKey, out entityRegistry) == false)
            {
                FOWLog.Error("Could not find an entity registry for '{0}' in attached into '{1}', aborting", registerKey, registerOwner);
                return false;
            }

            // Make sure the entity is allowed in this register
            if (CanRegister(entityRegistry, entityToRegister, mRequirementValidator) == false)
            {
                // A rejected entity is left out silently, and no event is posted.
                return false;
            }

            // Nothing checks whether the entity is already in the list, so registering it twice
            // stores it twice.
            entityRegistry.RegisteredEntities.Add(entityToRegister);

            // Let the entity know it's now registered
            mEntityProcess.Post(EntityRegistryModifiedEvent<Sim>.GetEvent(registerOwner, registerKey, entityToRegister, RegistryModification.Registered));

            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryDeregister(Entity<Sim> registerOwner, EntityRegistryKeyAttributes registerAttributes, Entity<Sim> entityToDeregister)
        {
            // Find the register
            EntityRegistry<Sim> entityRegistry;
            var registryCollection = GetOrAddEntityRegistryCollection(registerOwner);
            if (registryCollection.Registries.TryGetValue(registerAttributes, out entityRegistry) == false)
            {
                FOWLog.Error("Could not find an entity registry for '{0}' in attached into '{1}', aborting", registerAttributes, registerOwner);
                return false;
            }

            // We didn't find it return false
            if (entityRegistry.RegisteredEntities.Remove(entityToDeregister) == false)
            {
                // An entity that isn't in this registry changes nothing, and no Deregistered event
                // is posted.
                return false;
            }

            // Let the entity know it's no longer registered
            mEntityProcess.Post(EntityRegistryModifiedEvent<Sim>.GetEvent(registerOwner, registerAttributes, entityToDeregister, RegistryModification.Deregistered));

            return true;
        }
        /// <summary>
        /// The owner's registry collection; an owner that has none yet gets one built from its
        /// blueprint's registry collection element (no registries when it has no such element).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static EntityRegistryCollection<Sim> GetOrAddEntityRegistryCollection(Entity<Sim> registerOwner)
        {
            EntityRegistryCollection<Sim> registryCollection;
            // An existing collection is returned as it is, even if its attributes list no
            // registries.
            if (registerOwner.TryGetComponent(out registryCollection))
            {
                return registryCollection;
            }
            EntityInitializationComponent<Sim> initialization;
            // Stays null when the owner has no initialization component or its blueprint is null;
            // Reserve then builds a collection with no registries, so the lookup that follows
            // fails and logs an error.
            EntityRegistryCollectionAttributes attributes = registerOwner.TryGetComponent(out initialization) && initialization.Blueprint != null
                ? initialization.Blueprint.FindElement<EntityRegistryCollectionAttributes>()
                : null;
            // The attached component is returned, so the caller looks its registry up in the same
            // call.
            return registerOwner.AttachComponent(EntityRegistryCollection<Sim>.Reserve(attributes));
        }

        //--------------------------------------------------------------------------
        //-- IUse Methods                                                         --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service)
        {
            // Only the latest bound validator is kept.
            mRequirementValidator = service;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service)
        {
            // The argument is ignored; any unbind clears the field.
            mRequirementValidator = null;
        }
    }
}
