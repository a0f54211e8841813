/*
 * Checks HitEvent payload equality and validity on a standalone entity system. Payloads that
 * differ only in direction are equal and hash alike. A different hit type makes them unequal. A
 * payload whose target has been destroyed is invalid, and so is the None payload.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class CombatActionsTests
    {
        [Fact]
        public void HitPayloadsDifferingOnlyInDirectionAreOneHitAndADeadTargetIsNoHit()
        {
            var entities = new EntitySystem<Sim>(8, 4);
            var shooter = entities.CreateEntity("shooter");
            var target = entities.CreateEntity("target");
            var fromLeft = new HitEvent.EventPayload(shooter, target, HitEvent.HitType.Damage, new Vector3(1, 0, 0));
            var fromRight = new HitEvent.EventPayload(shooter, target, HitEvent.HitType.Damage, new Vector3(-1, 0, 0));
            var heal = new HitEvent.EventPayload(shooter, target, HitEvent.HitType.Heal, new Vector3(1, 0, 0));

            // Direction is left out of equality: (1, 0, 0) and (-1, 0, 0) count as one hit.
            Assert.True(fromLeft.Equals(fromRight));
            Assert.Equal(fromLeft.GetHashCode(), fromRight.GetHashCode());
            Assert.False(fromLeft.Equals(heal));
            Assert.True(fromLeft.IsValid());

            entities.DestroyEntity(target);

            // The same payload value becomes invalid after DestroyEntity, so validity is checked
            // against the target's current state, not stored when the payload was built.
            Assert.False(fromLeft.IsValid());
            Assert.False(HitEvent.EventPayload.None.IsValid());
        }
    }
}
