/*
 * Checks EntityRelationHelper.TryFindRelativeEntity with two AttackWeaponOwner steps. Ownership is
 * modelled by a Holder component, and GetHolder is bound as the weapon-owner lookup for the test's
 * own entity type. Gun to tank to pilot succeeds. Starting at the tank fails, because the pilot
 * has no Holder for the second step.
 */
using Carbon.Core.Entities;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class GateActionsTests
    {
        private sealed class Kind : EntityType
        {
        }

        private sealed class Holder
        {
            public Entity<Kind> Owner;
        }

        /// <summary>
        /// Fails, with a default owner, when the entity has no Holder component; that failure is
        /// what ends the second lookup from the tank.
        /// </summary>
        private static bool GetHolder(Entity<Kind> entity, out Entity<Kind> owner)
        {
            var holder = entity.GetComponent<Holder>();
            owner = holder != null ? holder.Owner : default;
            return holder != null;
        }

        // Binds the weapon-owner step the way SimEntityRelationHelper does for Sim.
        private sealed class KindRelationHelper : EntityRelationHelper<Kind>
        {
            /// <summary>
            /// Assigns the helper's static weapon-owner lookup for Kind; it must be called before
            /// TryFindRelativeEntity.
            /// </summary>
            public static void Bind() => sGetWeaponOwner = GetHolder;
        }

        [Fact]
        public void TwoWeaponOwnerStepsGiveTheOwnersOwnerAndAMissingOwnerFails()
        {
            var entities = new EntitySystem<Kind>(8, 4);
            var pilot = entities.CreateEntity("pilot");
            var tank = entities.CreateEntity("tank");
            var gun = entities.CreateEntity("gun");
            gun.Add<Holder>().Owner = tank;
            tank.Add<Holder>().Owner = pilot;
            KindRelationHelper.Bind();
            // Two steps of the same relation: the owner's owner.
            var ownersOwner = new EntityRelationDescription(EntityRelationType.AttackWeaponOwner, EntityRelationType.AttackWeaponOwner);

            Assert.True(EntityRelationHelper<Kind>.TryFindRelativeEntity(gun, ownersOwner, out var found));
            Assert.Equal(pilot, found);
            // Tank gives pilot on the first step, but the pilot has no Holder, so the second step
            // fails.
            Assert.False(EntityRelationHelper<Kind>.TryFindRelativeEntity(tank, ownersOwner, out _));
        }
    }
}
