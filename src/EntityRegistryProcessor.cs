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
    public class EntityRegistryProcessor : SimProcessorBase
    {
        //--------------------------------------------------------------------------
        //-- Private Members                                                  --
        //--------------------------------------------------------------------------
        private static readonly Name sNoOpName;

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private SimRequirementValidator mRequirementValidator;

        //----------------------------------------------------------------------
        //-- SimProcessorBase Methods                                         --
        //----------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // All work happens in event handlers; nothing runs per tick.
            return;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            base.OnInitialize(entityProcess);

            // Get command lookups needed across processor calls
            mEntityProcess = entityProcess;

            // Reserve Simulation services needed
            mEntityProcess.Services.Reserve(ref mRequirementValidator);

            // Add event listeners
            var eventBroadcaster = mEntityProcess.Broadcaster;
            eventBroadcaster.AddListener<RequestRegisteredEntityEvent>(RequestRegisteredEntityEvent.GetGlobalListenerIndex(), OnRequestRegisteredEntityEvent);
            eventBroadcaster.AddListener<ModifyEntityRegistryEvent>(OnModifyEntityRegistryEvent);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // mEntityProcess is used here rather than the parameter, and it is cleared only after
            // base shutdown.
            var eventBroadcaster = mEntityProcess.Broadcaster;
            eventBroadcaster.RemoveListener<RequestRegisteredEntityEvent>(RequestRegisteredEntityEvent.GetGlobalListenerIndex(), OnRequestRegisteredEntityEvent);
            eventBroadcaster.RemoveListener<ModifyEntityRegistryEvent>(OnModifyEntityRegistryEvent);
            mEntityProcess.Services.Release(ref mRequirementValidator);

            base.OnShutdown(entityProcess);

            mEntityProcess = null;
        }

        //--------------------------------------------------------------------------
        //-- Event Handlers Methods                                               --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRequestRegisteredEntityEvent(RequestRegisteredEntityEvent ev)
        {
            // Early out if the event does not have the correct LHS
            if(ev.Data1 != sNoOpName)
            {
                FOWLog.Error("RequestRegisteredEntityEvent was requested but not have correct LHS {0}", ev.Data1);
                return;
            }

            // Pass entity that triggered the request and the context that triggered it
            mEntityProcess.RunLuaFunction<string>("RequestRegisteredEntity", ev.Data2.Entity, ev.Data3);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnModifyEntityRegistryEvent(ModifyEntityRegistryEvent ev)
        {
            switch (ev.RegistryModifier)
            {
            case ModificationOperation.Add:
                OnRegisterEntity(ev);
                break;

            case ModificationOperation.Remove:
                OnDeregisterEntity(ev);
                break;

            // Any modifier other than Add or Remove, including Invalid on a released event, is
            // logged and ignored.
            default:
                FOWLog.Error("Event addressed to {0} has invalid modifier {1}", ev.RegisterOwner.EntityId, ev.RegistryModifier);
                break;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRegisterEntity(ModifyEntityRegistryEvent ev)
        {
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
        private bool CanRegister(EntityRegistry<Sim> register, Entity<Sim> entityToRegister, SimRequirementValidator validator)
        {
            return EntityRegistryHelpers.PassesRegisterPrerequisites(register, entityToRegister, validator);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryRegister(Entity<Sim> registerOwner, EntityRegistryKeyAttributes registerKey, Entity<Sim> entityToRegister)
        {
            // Get register from collection
            EntityRegistry<Sim> entityRegistry;
            // The owner's registry collection is fetched or created, but the key must already
            // exist in it.
            var registryCollection = CommonUtilities.GetOrAddEntityRegistryCollection(registerOwner);
            if(registryCollection.Registries.TryGetValue(registerKey, out entityRegistry) == false)
            {
                FOWLog.Error("Could not find an entity registry for '{0}' in attached into '{1}', aborting", registerKey, registerOwner);
                return false;
            }

            // Make sure the entity is allowed in this register
            if (CanRegister(entityRegistry, entityToRegister, mRequirementValidator) == false)
            {
                return false;
            }

            // The entity is added without a duplicate check, so registering twice adds it twice.
            entityRegistry.RegisteredEntities.Add(entityToRegister);

            // Let the entity know it's now registered
            var registerEvent = RegisteredEntityRegisteredEvent.GetEvent(registerOwner, entityRegistry.Attributes, entityToRegister, true);
            // The registered event is broadcast on the registered entity, not on the owner; the
            // final flag is true for adding.
            entityToRegister.Broadcast(registerEvent);

            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryDeregister(Entity<Sim> registerOwner, EntityRegistryKeyAttributes registerAttributes, Entity<Sim> entityToDeregister)
        {
            // Find the register
            EntityRegistry<Sim> entityRegistry;
            var registryCollection = CommonUtilities.GetOrAddEntityRegistryCollection(registerOwner);
            if (registryCollection.Registries.TryGetValue(registerAttributes, out entityRegistry) == false)
            {
                FOWLog.Error("Could not find an entity registry for '{0}' in attached into '{1}', aborting", registerAttributes, registerOwner);
                return false;
            }

            // We didn't find it return false
            if (entityRegistry.RegisteredEntities.Remove(entityToDeregister) == false)
            {
                return false;
            }

            // Let the entity know it's no longer registered
            var deregisterEvent = RegisteredEntityRegisteredEvent.GetEvent(registerOwner, entityRegistry.Attributes, entityToDeregister, false);
            entityToDeregister.Broadcast(deregisterEvent);

            return true;
        }
    }
}
