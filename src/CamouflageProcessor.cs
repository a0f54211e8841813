/*
 * Tracks which entities stand inside camouflage trigger volumes and whether each one is hidden. A
 * trigger volume that owns a CamouflageProviderComponent can report a change. On entry the handler
 * adds an InsideCamouflageComponent to the entering entity, pointing at the volume and holding the
 * result of the provider's hide requirement; on any other change it removes that component. Each
 * process pass visits every entity with the component, records its provider in the consistency
 * record, and re-checks the requirement only when the provider's attributes mark it as an upkeep
 * requirement. OnInitialize must run before any event or pass, because both rely on the component
 * IDs it sets up.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Services;
    using Carbon.Simulation.Data;
    
    public sealed class CamouflageProcessor : SimProcessorBase, IUse<RequirementValidator<Sim>>
    {
        //--------------------------------------FIELDS--------------------------------------
        private readonly System.Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessInsideCamouflageDelegate;
        private RequirementValidator<Sim> mRequirementValidator;

        /// <summary>
        /// Lets the service binding replace the validator given to the constructor; CanHide always
        /// reads this field.
        /// </summary>
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service) { mRequirementValidator = service; }
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service) { mRequirementValidator = null; }
        
        //--------------------------------------CONSTRUCTORS--------------------------------------

        public CamouflageProcessor(RequirementValidator<Sim> requirementValidator)
            : base(SimProfilerCategory.FogOfWar, "Camouflage Processor")
        {
            mProcessInsideCamouflageDelegate = ProcessInsideCamouflage;
            mRequirementValidator = requirementValidator;
        }
        
        //--------------------------------------PUBLIC METHODS--------------------------------------
        
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Component IDs are set up before the handler is registered, because the handler and
            // DoProcess both look components up by these IDs.
            CamouflageProviderComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            InsideCamouflageComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            entityProcess.AddHandler<TriggerVolumeContentsModifiedEvent>(TriggerVolumeContentsModifiedEventHandler);
        }

        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            CamouflageProviderComponent.ShutdownPooledComponentID();
            InsideCamouflageComponent.ShutdownPooledComponentID();
            entityProcess.RemoveHandler<TriggerVolumeContentsModifiedEvent>(TriggerVolumeContentsModifiedEventHandler);
        }
        
        //--------------------------------------PROTECTED METHODS--------------------------------------

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Only entities already inside a camouflage volume are visited; entities outside
            // camouflage are not touched here.
            entityProcess.EntitySystem
                .Query()
                .Has<InsideCamouflageComponent>(InsideCamouflageComponent.ComponentID)
                .Do(mProcessInsideCamouflageDelegate, entityProcess, consistencyRecord);
        }

        //--------------------------------------PRIVATE METHODS--------------------------------------
        
        private void ProcessInsideCamouflage(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            InsideCamouflageComponent insideCamouflageComponent = entity.GetComponent<Sim, InsideCamouflageComponent>(InsideCamouflageComponent.ComponentID);
            // The provider's hash goes into the record for every visited entity, whether or not
            // IsHidden is recomputed below.
            consistencyRecord.AddElement(sInsideCamouflageLabel, insideCamouflageComponent.CamouflageProviderEntity.GetHashCode());

            CamouflageProviderComponent camouflageProviderComponent = insideCamouflageComponent.CamouflageProviderEntity.GetComponent<Sim, CamouflageProviderComponent>(CamouflageProviderComponent.ComponentID);
            // A null component means the provider entity no longer has one, and IsHidden keeps its
            // last value. Without the upkeep flag, the value set on entering is kept for the whole
            // stay.
            if (camouflageProviderComponent != null && camouflageProviderComponent.Attributes.IsUpkeepRequirement)
            {
                insideCamouflageComponent.IsHidden = CanHide(entity, camouflageProviderComponent);
            }
        }

        private void TriggerVolumeContentsModifiedEventHandler(TriggerVolumeContentsModifiedEvent ev)
        {
            var triggerVolumeEntity = ev.TriggerVolumeEntity;
            
            var camouflageProviderComponent = triggerVolumeEntity.GetComponent<Sim, CamouflageProviderComponent>(CamouflageProviderComponent.ComponentID);
            // Volumes without a camouflage provider are ignored, so other trigger volumes never
            // add or remove the component.
            if (camouflageProviderComponent == null)
            {
                return;
            }

            var triggeringEntity = ev.TriggeringEntity;   
            if (ev.TriggeringChange == TriggerVolumeContentsModifiedEvent.TriggerVolumeChangeType.Entering)
            {
                // The component is attached first and its provider and hidden state are filled in
                // right after.
                InsideCamouflageComponent insideCamouflageComponent = InsideCamouflageComponent.Reserve();
                triggeringEntity.AddComponent(InsideCamouflageComponent.ComponentID, insideCamouflageComponent);
                insideCamouflageComponent.CamouflageProviderEntity = triggerVolumeEntity;
                insideCamouflageComponent.IsHidden = CanHide(triggeringEntity, camouflageProviderComponent);
            }
            else
            {
                // Any change other than Entering is treated as leaving, and the component is
                // removed without checking which provider it points at.
                triggeringEntity.RemoveComponent<Sim, InsideCamouflageComponent>(InsideCamouflageComponent.ComponentID);
            }
        }
        
        private bool CanHide(Entity<Sim> entity, CamouflageProviderComponent camouflageProviderComponent)
        {
            RequirementBase requirement = (RequirementBase)camouflageProviderComponent.Attributes.HideRequirement;
            // Entities without commander ownership are checked with Entity<Sim>.None as their
            // commander.
            Entity<Sim> commanderEntity = entity.TryGetComponent(out CommanderOwnership<Sim> ownership) ? ownership.CommanderEntity : Entity<Sim>.None;
            RequirementContext<Sim> context = new RequirementContext<Sim>(entity, commanderEntity);
            
            return RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, context, requirement, true, true);
        }

        private static readonly Name sInsideCamouflageLabel = new Name("Inside Camouflage");
    }
}
