using System;
using Carbon.Attributes;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using Debug = System.Diagnostics.Debug;

namespace Carbon.Simulation
{
    public sealed class AbilityCommand : SimCommandBase<AbilityCommand>
    {
        /// <summary>
        /// The id of the ability that was commanded to be activated
        /// </summary>
        public Suid AbilityID { get; private set; }

        /// <summary>
        /// The entities performing the ability
        /// </summary>
        public readonly Collection<Entity<Sim>> CasterEntities = new Collection<Entity<Sim>>();
        
        /// <summary>
        /// The targets the ability was activated against
        /// </summary>
        public readonly Collection<Target<Sim>> Targets = new Collection<Target<Sim>>();

        /// <summary>
        /// How the command is executed in the queue
        /// </summary>
        public OrderQueueOption QueueOption { get; private set; }
        #region Methods
        
        public void Setup(AbilityAttributes ability, Collection<Entity<Sim>> casterEntities, Collection<Target<Sim>> targets, OrderQueueOption queueOption)
        {
            AbilityID                 = ability.Id;
            CasterEntities.Clear(casterEntities.Count);
            foreach (var casterEntity in casterEntities)
            {
                CasterEntities.Add(casterEntity);
            }
            Targets.Clear(targets.Count);
            foreach (var target in targets)
            {
                Targets.Add(target);
            }
            QueueOption               = queueOption;
            foreach (var entity in CasterEntities)
            {
                PresentationRuntimeIdentifier.AssertValid(entity);
            }
        }

        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            if (CasterEntities.Count == 0)
            {
                return false;
            }

            foreach (var simEntity in CasterEntities)
            {
                if (!againstEntities.Contains(simEntity))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            if (CasterEntities.Count == 0)
            {
                return false;
            }
            if (!entityMap.TryGetPresFromSim(CasterEntities[0], out var presEntity))
            {
                return false;
            }
            if (!presEntity.TryGetComponent<ExternalAbilities>(out var externalAbilitiesComponent))
            {
                return false;
            }

            var abilityInstance = externalAbilitiesComponent.GetAbility(AbilityID);
            var abilityAttributes = abilityInstance.Attributes;

            if (abilityAttributes.IsAutoCast)
            {
                return true;
            }
            else
            {
                if (!allowedInteractions.IsAllowedAbilityInteraction(abilityInstance))
                    return false;
            }
            
            var bypassCommandFilters = allowedInteractions.BypassOrderFilter;

            foreach (var entity in CasterEntities)
            {
                // We need to check a few things for each entity before allowing our presentation to issue this command

                if (!entityMap.TryGetPresFromSim(entity, out var entityPres))
                {
                    return false;
                }

                var abilitiesComponent = entityPres.GetComponent<ExternalAbilities>();

                if (!abilitiesComponent.HasAbility(AbilityID))
                {
                    Debug.WriteLine("Attempted to issue ability command for an ability that a caster does not possess.");
                    return false;
                }

                var abilityInst = abilitiesComponent.GetAbility(AbilityID);

                if (!bypassCommandFilters)
                {
                    if (!abilityInst.CanCast())
                    {
                        // Ability has active commands pending, fail validation
                        return false;
                    }

                    if (abilityAttributes.CheckChannelTargets)
                    {
                        foreach (var target in Targets)
                        {
                            if (!target.TryValidate(abilityAttributes, entityMap[entity], out _))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        public override void Execute(SimulationBase sim)
        {
            foreach (var entity in CasterEntities)
            {
                var                        abilities = sim.GetComponentData<ExternalAbilities>(entity);
                ref AbilityActivationData abilityActivationData = ref abilities.AddOrGetAbility(sim, entity, AbilityID, QueueOption, out bool addedToQueue);

                var components = sim.GetEntityComponents(entity);
                var casterTransformComponent = components.Transform;
                var casterPosition = casterTransformComponent.Projection;
                
                Q64Vec2 casterForward;

                if (Targets.Count == 0)
                {
                    casterForward = casterTransformComponent.Forward;
                }
                else
                {
                    var firstTarget = Targets[0];

                    if (firstTarget.TargetType == ActionTargetType.None)
                    {
                        casterForward = casterTransformComponent.Forward;
                    }
                    else
                    {
                        casterForward = (firstTarget.Position2 - casterPosition).NormalizedZeroSafe;
                    }
                }

                float currentTime = sim.Time.CurrentTurn;
                
                abilityActivationData.SetCommandTime(currentTime);
                abilityActivationData.Activation.TargetInfo.SetTargetList(Targets);
                abilityActivationData.Activation.CasterInfo.Setup(casterPosition, casterForward);

                var ability = abilities.GetAbility(AbilityID);

                // If this AbilityCommand should spawn a queued ability activation, create the activation data first
                if (addedToQueue)
                {
                    ability.OnActivationCommandIssued(sim, QueueOption, abilityActivationData);
                    ability.OnEntityCommandIssued(sim, entity, abilityActivationData);
                }
                else if (QueueOption != OrderQueueOption.Replace)
                {
                    throw new InvalidOperationException("You must always create new queued commands.");
                }
                
                Debug.WriteLine($"Execute {ability.Name} on {casterTransformComponent.Projection}");
            }
        }

        #region Serialization

        protected override sealed void OnWrite(BinaryStreamWriter writer)
        {
            AbilityID.Write(writer);
            writer.Write((byte)QueueOption);
            
            writer.WriteCollection(CasterEntities);
            WriteTargetCollection(writer, Targets);
        }

        protected override sealed void OnRead(BinaryStreamReader reader)
        {
            AbilityID = Suid.Read(reader);
            QueueOption = (OrderQueueOption)reader.ReadByte();
            
            if (reader.ReadCollectionSize(out var collectionSize))
            {
                CasterEntities.Clear(collectionSize);
                for (var i = 0; i < collectionSize; i++)
                {
                    CasterEntities.Add(reader.ReadEntity<Sim>());
                }
            }
            
            ReadTargetCollection(reader, Targets);
        }

        private void WriteTargetCollection(BinaryStreamWriter writer, Collection<Target<Sim>> value)
        {
            const sbyte kNullCollectionFlag = -1;
            if (value == null)
            {
                writer.Write(kNullCollectionFlag);
                return;
            }
            writer.Write(value.Count);
            for (int i = 0; i < value.Count; ++i)
            {
                value[i].Write(writer);
            }
        }

        private void ReadTargetCollection(BinaryStreamReader reader, Collection<Target<Sim>> collectionToWriteTo)
        {
            if (reader.ReadCollectionSize(out int count))
            {
                collectionToWriteTo.Clear(count);
                for (int i = 0; i < count; ++i)
                {
                    collectionToWriteTo.Add(Target<Sim>.Read(reader));
                }
            }
        }

        protected override int OnGetChecksum()
        {
            var hashCode = AbilityID.GetHashCode();
            unchecked
            {
                hashCode = (hashCode * kPrimeHashNumberMultiplier) ^ CasterEntities.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) ^ Targets.GetHashCode();
                hashCode = (hashCode * kPrimeHashNumberMultiplier) ^ (int)QueueOption;
            }
            
            return hashCode;
        }
        #endregion
        #endregion
    }
}
