/*
 * Represents a commander's sight check limited to a circle, keeping the circle, commander and
 * stealth flag; Position and Radius come from the circle, while visibility tests and gathering are
 * delegated.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation
{
    public struct CommanderSightCircleQuery<TEntity> : ICommanderSightQuery<TEntity>
        where TEntity : EntityType
    {
        private readonly Circle mCircle;
        /// <summary>
        /// Unlike the circle, the commander and stealth flag can change after construction; since
        /// this is a struct, a change made on a copy does not reach the original.
        /// </summary>
        private Entity<TEntity> mCommander;
        private bool mDetectStealth;

        public CommanderSightCircleQuery(
            Entity<TEntity> commander,
            Circle circle,
            bool detectStealth
        )
        {
            mCircle = circle;
            mCommander = commander;
            mDetectStealth = detectStealth;
        }

        public Entity<TEntity> Commander { get => mCommander; set => mCommander = value; }
        public bool DetectStealth { get => mDetectStealth; set => mDetectStealth = value; }

        public Vector2 Position => mCircle.Position;

        public Real Radius => mCircle.Radius;

        public bool CanSee(SightCheckerBase<TEntity> sightChecker, Entity<TEntity> entity)
        {
            return sightChecker.CanSee(Commander, DetectStealth, entity, mCircle);
        }

        public void GatherItems(SightSpatialGrid<TEntity> commanderSight, Collection<Entity<TEntity>> items)
        {
            commanderSight.GatherItems(this, items);
        }
    }
}
