using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Time;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class SightChecker : SightCheckerBase<Sim>
    {
        /// <summary>
        /// The observers the checker holds, each as it stands in its commander's sight grid, the
        /// commander whose grid holds it, and the sight rects reported since the last Calculate.
        /// </summary>
        private readonly Dictionary<Entity<Sim>, Observer<Sim>> mObservers = new Dictionary<Entity<Sim>, Observer<Sim>>();
        private readonly Dictionary<Entity<Sim>, Entity<Sim>> mObserverCommanders = new Dictionary<Entity<Sim>, Entity<Sim>>();
        private readonly Dictionary<Entity<Sim>, Rect> mPendingSightRects = new Dictionary<Entity<Sim>, Rect>();
        private readonly List<Entity<Sim>> mPendingOrder = new List<Entity<Sim>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanSeePosition(Entity<Sim> entity, Vector2 position)
        {
            var entityCanSee = new CanSeePositionSimPredicate(position);

            return EntityCanSee(entity, entityCanSee, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanSeeCircle(Entity<Sim> entity, Circle circle)
        {
            var entityCanSeeCircle = new CanSeeCircleSimPredicate(circle);

            return EntityCanSee(entity, entityCanSeeCircle, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanDetectStealthAtCircle(Entity<Sim> entity, Circle circle)
        {
            var entityCanDetectStealthAtCircle = new CanSeeCircleSimPredicate(circle);

            return EntityCanSee(entity, entityCanDetectStealthAtCircle, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EntityCanSeeEntity(Entity<Sim> entity, Entity<Sim> spottable)
        {
            var entityCanSeeEntity = new CanSeeEntitySimPredicate(spottable);

            return EntityCanSee(entity, entityCanSeeEntity, false);
        }

        /// <summary>
        /// Whether the spotter can spot the spottable: the spotter's commander has spotted it
        /// through the fog of war and it stands within the spotter's sight range, edge to edge.
        /// The one to be spotted comes first, as the AI's safety check of a worker asks it of
        /// each enemy it knows of.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EntityCanSpotEntity(Entity<Sim> spottable, Entity<Sim> spotter)
        {
            var entityCanSpotEntity = new CanSpotEntitySimPredicate(spottable);

            return EntityCanSee(spotter, entityCanSpotEntity, false);
        }

        /// <summary>
        /// The entity's sight gives the range the predicate is tested with: its sight range, or
        /// its stealth detection range when stealth is to be detected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EntityCanSee<TPredicate>(Entity<Sim> entity, TPredicate predicate, bool detectStealth)
            where TPredicate : ISightSimPredicate
        {
            if(!entity.HasComponent<SightComponent>())
            {
                return false;
            }

            var sightComponent = entity.GetComponent<SightComponent>();

            #if DEBUG
            if(!entity.IsAlive)
            {
                return false;
            }
            #endif

            var sightAttributes = sightComponent.Attributes;
            var sightRange = detectStealth ? sightAttributes.StealthDetectionRange : sightAttributes.SightRange;

            if(predicate.Invoke(entity, sightRange))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The entity sees a position within the range of where it stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanSeePosition(Entity<Sim> entity, Vector2 position, Real sightRange)
        {
            Vector2 offset = position - PositionComponent.GetPosition2(entity);
            return offset.SqrMagnitude <= sightRange * sightRange;
        }

        /// <summary>
        /// The entity sees a circle that reaches within the range of where it stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CanSeeCircle(Entity<Sim> entity, Circle circle, Real sightRange)
        {
            Real reach = sightRange + circle.Radius;
            Vector2 offset = circle.Position - PositionComponent.GetPosition2(entity);
            return offset.SqrMagnitude <= reach * reach;
        }

        /// <summary>
        /// Links the entity into the sight of its commander with its current sight rect; an
        /// entity without a commander, or whose commander has no sight, gives none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Entity<Sim> entity)
        {
            RemoveObserver(entity);

            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
            if (!commander.IsValid || !HasCommanderSight(commander) || !entity.HasComponent<SightComponent>())
            {
                return;
            }

            var observer = new Observer<Sim>(entity, entity.GetComponent<SightComponent>().SightRect);
            AddObserver(observer, commander);
            mObservers[entity] = observer;
            mObserverCommanders[entity] = commander;
        }

        /// <summary>
        /// Takes the entity out of the sight it gives; false when it gave none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveObserver(Entity<Sim> entity)
        {
            if (!mObservers.TryGetValue(entity, out Observer<Sim> observer))
            {
                return false;
            }

            if (mPendingSightRects.Remove(entity))
            {
                mPendingOrder.Remove(entity);
            }

            Entity<Sim> commander = mObserverCommanders[entity];
            mObservers.Remove(entity);
            mObserverCommanders.Remove(entity);
            return RemoveObserver(observer, commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasObserver(Entity<Sim> entity)
        {
            return mObservers.ContainsKey(entity);
        }

        /// <summary>
        /// The observer's new sight rect is taken into its commander's sight by the next Calculate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateObserverPosition(Entity<Sim> entity, Rect sightRect)
        {
            if (!mObservers.ContainsKey(entity))
            {
                return;
            }

            if (!mPendingSightRects.ContainsKey(entity))
            {
                mPendingOrder.Add(entity);
            }
            mPendingSightRects[entity] = sightRect;
        }

        /// <summary>
        /// Moves the observer into the sight of the commander that owns it now.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TransferObserver(Entity<Sim> entity)
        {
            if (!mObserverCommanders.TryGetValue(entity, out Entity<Sim> commander)
                || commander == CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity))
            {
                return;
            }

            Add(entity);
        }

        /// <summary>
        /// The observer's sight stands in its commander's sight as last reported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool UpdateWasHandled(Entity<Sim> entity)
        {
            return mObservers.ContainsKey(entity) && !mPendingSightRects.ContainsKey(entity);
        }

        /// <summary>
        /// Brings the commanders' sight up to the sight rects reported since the last call, in the
        /// order they were reported.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Calculate()
        {
            for (int i = 0; i < mPendingOrder.Count; ++i)
            {
                Entity<Sim> entity = mPendingOrder[i];
                Observer<Sim> oldObserver = mObservers[entity];
                var newObserver = new Observer<Sim>(entity, mPendingSightRects[entity]);
                UpdateObserver(oldObserver, newObserver, mObserverCommanders[entity]);
                mObservers[entity] = newObserver;
            }

            mPendingOrder.Clear();
            mPendingSightRects.Clear();
        }
    }
}
