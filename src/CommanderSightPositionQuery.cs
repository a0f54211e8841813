/*
 * Describes a sight query anchored at one point for one commander. It holds the commander, a fixed
 * world position and whether stealthed entities count. GatherItems collects candidate entities at
 * that position from the sight grid. CanSee then decides each candidate by handing the commander,
 * position and stealth flag to a SightCheckerBase. Radius is always zero, so the query covers a
 * point rather than an area.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Sight query that combines the vision ability of a commander with some set
    /// of parameters which defines what should and should not be found.
    /// </summary>
    public struct CommanderSightPositionQuery<TEntity> : ICommanderSightQuery<TEntity>
        where TEntity : EntityType
    {
        /// <summary>
        /// Set only by the constructor and has no setter, unlike Commander and DetectStealth, so a
        /// query keeps the position it was created with.
        /// </summary>
        private readonly Q64.Vector2 mPosition;

        private Entity<TEntity> mCommander;
        private bool mDetectStealth;

        //----------------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommanderSightPositionQuery(Entity<TEntity> commander, Q64.Vector2 position, bool detectStealth)
        {
            mCommander = commander;
            mPosition = position;
            mDetectStealth = detectStealth;
        }

        /// <summary>
        /// Because this is a struct, setting Commander or DetectStealth changes only the instance
        /// it is called on, not copies already handed to other code.
        /// </summary>
        public Entity<TEntity> Commander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            readonly get => mCommander;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => mCommander = value;
        }

        public bool DetectStealth
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			readonly get => mDetectStealth;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => mDetectStealth = value;
		}

		public Q64.Vector2 Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mPosition;
        }

        public Q64.Real Radius
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 0;
        }

        ///-------------------------------------------------------------------------------------------------
        /// <summary>
        /// Does the referenced entity satisfy the sight check. Test LOS area, skip self, skip PIDs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanSee(SightCheckerBase<TEntity> sightChecker, Entity<TEntity> entity)
        {
            return sightChecker.CanSee(Commander, Position, entity, DetectStealth);
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItems(SightSpatialGrid<TEntity> commanderSight, Collection<Entity<TEntity>> items)
        {
            // Three point lookups at the query position, one per diplomacy state, all given the
            // same items collection; only Self, Friendly and Hostile are requested.
            commanderSight.GetItemsFromPoint(mPosition, items, DiplomacyState.Self);
            commanderSight.GetItemsFromPoint(mPosition, items, DiplomacyState.Friendly);
            commanderSight.GetItemsFromPoint(mPosition, items, DiplomacyState.Hostile);
        }
    }
}
