/*
 * Initializes a placed construction entity. It writes building state, position, angle and scale
 * into the entity's BaseStateComponent, announces the state change and plays the construction
 * effect clip. It then folds the placed state into the entity's checksum. The entity must already
 * carry a PositionComponent and an OrientationComponent.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Checksumming;
using Carbon.Audio;
using Carbon.Core.Data.References;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling.Tracking;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class PlacementInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            var baseState = entity.GetOrAdd<BaseStateComponent>();
            // Uses the passed element when it is ConstructionAttributes; otherwise it reads
            // ConstructionAttributes from the entity.
            var buildingAttributes = (attributes as ConstructionAttributes) ?? entity.Attributes<ConstructionAttributes>();
            var effectClip = buildingAttributes.EffectClip;
            var effectClipReference = new DataReference<AudioClip>(effectClip.Package, effectClip.ID);

            entity.SendEvent(BuildingStateChange.GetEvent(buildingAttributes.ID, entityBlueprint.BuildingState));
            // Plays the effect clip with both numeric arguments at 1.
            entity.GetOrAdd<AudioEmitterComponent>().Play(effectClipReference, 1, 1);
            baseState.BuildingState = entityBlueprint.BuildingState;

            var transform = entity.Get<PositionComponent>();
            baseState.Position = transform.Position;
            baseState.Angle = entity.Get<OrientationComponent>().Angle;
            // Scale is fixed at one on both axes and is not part of the checksum below.
            baseState.Scale = new Vector2(1, 1);
            
            // checksum
            {
                var position = baseState.Position;
                var checksum = StableChecksumComputer.kSeed;
                
                checksum = Checksum32.Compute(buildingAttributes.ID.Hash, checksum);
                // Raw values of the Q64 numbers are mixed in. Magnitude is taken as the component
                // already holds it, since this method does not set it.
                checksum = Checksum32.Compute(position.x.RawValue, checksum);
                checksum = Checksum32.Compute(position.y.RawValue, checksum);
                checksum = Checksum32.Compute(baseState.Angle.RawValue, checksum);
                checksum = Checksum32.Compute(baseState.Magnitude.RawValue, checksum);
                checksum = Checksum32.Compute((int) baseState.BuildingState, checksum);
                
                ChecksumComponent.IntegrateChecksum<BaseStateComponent>(baseState, checksum);
            }
            
            // Set after the checksum, so the animation state does not contribute to it.
            baseState.AnimationState = AnimationState.Idle;
        }
    }
}
