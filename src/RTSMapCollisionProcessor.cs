/*
 * Keeps moving entities inside the map and out of blocked grid cells by turning each overlap into
 * a half-plane contact and pushing the collider circle out along its normal. DoProcess gathers
 * entities that have RTSMapObstacleContacts and a PositionComponent. For each one, a shared heap
 * is cleared, filled with map-bound and blocked-cell contacts, and drained while the circle moves;
 * then the position and, when needed, the move destination are updated. A second pass posts
 * collision and position events for colliders that kept a contact. Map layers, playable area and
 * event system come from bound services.
 */
using System;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Services;
using Carbon.Core.Utility;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A contact of a collider with the map: the half-plane it must keep to, plus the collider's
    /// offset along the normal when the contact was made, which is what the contact heap orders on.
    /// </summary>
    public struct RTSMapContactData : System.IEquatable<RTSMapContactData>, System.IComparable<RTSMapContactData>
    {
        /// <summary>
        /// Normal points to the allowed side and Point lies on the edge; the collider is clear of
        /// the contact once its centre is radius plus slop from Point along Normal.
        /// </summary>
        public readonly Carbon.Core.Numerics.Q64.Semiplane Contact;
        /// <summary>
        ///     The cached result of dot(contact.Normal, contactCenterOffset).
        /// </summary>
        public readonly Carbon.Core.Numerics.Q64.Real OffsetValue;
        /// <summary>
        /// When set, ProcessEnqueuedContacts records the contact as a constraint even if earlier
        /// pushes already moved the collider clear of it; MakeBoundContact sets it on every
        /// map-bound contact.
        /// </summary>
        public readonly bool ForceEnqueue;
        /// <summary>
        /// The empty contact, built in the static constructor with Semiplane.None and offset -1;
        /// Clear copies it, which leaves MapIndex at kInvalidMapIndex.
        /// </summary>
        public static readonly RTSMapContactData None;

        /// <summary>
        /// Which bound of the map the contact is with (left, right, bottom, top: 0 to 3), or
        /// kInvalidMapIndex for a contact that is with no bound.
        /// </summary>
        public const int kInvalidMapIndex = -1;
        /// <summary>
        /// Stays kInvalidMapIndex for blocked-cell contacts; ComputeAndEnqueueMapBoundContacts
        /// enqueues a per-axis contact only when MakeBoundContact has set this to something else.
        /// </summary>
        public int MapIndex;
        /// <summary>
        /// Whether the contact keeps its collider inside the map.
        /// </summary>
        public bool RemainsInsideMap;

        /// <summary>
        /// Takes the offset as given instead of deriving it from a circle; used only to build None.
        /// </summary>
        private RTSMapContactData(Carbon.Core.Numerics.Q64.Semiplane contact, Carbon.Core.Numerics.Q64.Real offsetValue)
        {
            this.Contact = contact;
            this.OffsetValue = offsetValue;
            this.ForceEnqueue = false;
            this.MapIndex = kInvalidMapIndex;
            this.RemainsInsideMap = false;
        }

        /// <summary>
        /// The offset is the centre's signed distance from the edge along the normal. Example:
        /// normal (1, 0), point (0, 5) and centre (1, 5) give 1, so a radius of 2 overlaps by 1.
        /// </summary>
        public RTSMapContactData(Carbon.Core.Numerics.Q64.Semiplane contact, Carbon.Core.Numerics.Q64.Circle generatingCircle, bool forceEnqueue = false)
        {
            this.Contact = contact;
            this.OffsetValue = Carbon.Core.Numerics.Q64.Vector2.Dot(contact.Normal, generatingCircle.Center - contact.Point);
            this.ForceEnqueue = forceEnqueue;
            this.MapIndex = kInvalidMapIndex;
            this.RemainsInsideMap = false;
        }

        /// <summary>
        /// Back to no contact.
        /// </summary>
        public void Clear() => this = None;

        public bool IsValid() => Real.Half >= this.OffsetValue;

        /// <summary>
        /// Two contacts are equal when their half-planes are; offset, flags and MapIndex are not
        /// compared.
        /// </summary>
        public bool Equals(RTSMapContactData other) => this.Contact.Equals(other.Contact);
        /// <summary>
        /// Orders by the raw fixed-point offset taken at creation, before any push;
        /// ProcessEnqueuedContacts recomputes the offset against the moved centre after each pop.
        /// </summary>
        public int CompareTo(RTSMapContactData other) => this.OffsetValue.RawValue.CompareTo(other.OffsetValue.RawValue);
        static RTSMapContactData() => None = new RTSMapContactData(Carbon.Core.Numerics.Q64.Semiplane.None, -Real.One);
    }

    /// <summary>
    ///     Processor that implements CollisionComponent for map bounds and gaps.
    /// </summary>
    public class RTSMapCollisionProcessor : SimProcessorBase, Carbon.Core.Services.IUse<global::Carbon.Simulation.Data.LevelAttributes>, Carbon.Core.Services.IUse<Carbon.Core.Events.IEventSystem>, Carbon.Core.Services.IUse<RTSGameMap>
    {
        /// <summary>
        /// How far past a contact a collider is pushed, so that a point collider leaves a blocked
        /// cell rather than stopping on its edge.
        /// </summary>
        private static readonly Real kContactSlop = Real.Epsilon1;

        /// <summary>
        /// Reused every tick: DoProcess clears and refills it first, so both of its passes walk the
        /// same colliders.
        /// </summary>
        private readonly Collection<Entity<Sim>> mColliders = new Collection<Entity<Sim>>();

        private static readonly Name sDestinationLabel;
        private static readonly Name sPenetrationCountLabel;
        private static readonly Name sMapCollisionResponseLabel;
        private static readonly Name sEntityCollisionResponseLabel;

        //Cached Map Properties
        private GridRect mGridRect;
        /// <summary>
        /// A zero width or height, as after Unbind, makes GetBounds fall back to the whole grid.
        /// </summary>
        private Rect mPlayableArea;
        /// <summary>
        /// Ground layers serve colliders without a Mover3DComponent, air layers those with one.
        /// </summary>
        private PathfindingGridLayer mGroundPathfindingGridLayer;
        private PathfindingGridLayer mAirPathfindingGridLayer;
        private VGGapLayer mGroundGapLayer;
        private VGGapLayer mAirGapLayer;

        //Event System
        private IEventSystem mEventSystem;

        //Constraint Processing
        private const int kExpectedSimultaneousContacts = 128;
        /// <summary>
        /// Shared by all colliders: within one ProcessMapCollision call
        /// PrimeObstacleContactComponent clears it, the compute steps fill it and
        /// ProcessEnqueuedContacts empties it.
        /// </summary>
        private readonly DAryHeap<RTSMapContactData> mContactProcessingHeap;
        private readonly Collection<VGGap> mGapQueryScratchpad;

        //Delegates
        private readonly Action<Entity<Sim>, PathfindingGridLayer, VGGapLayer, IConsistencyRecord> mProcessMapCollisionDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessMapCollisionEffectsDelegate;

        // The collider whose contacts are being processed, as they push it.
        private Circle mCollider;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RTSMapCollisionProcessor()
            : base(SimProfilerCategory.Movement, nameof(RTSMapCollisionProcessor))
        {
            mContactProcessingHeap = new DAryHeap<RTSMapContactData>();
            mGapQueryScratchpad = new Collection<VGGap>();
            // Both delegates are made once here, so DoProcess does not create a new delegate from
            // a method group on each call.
            mProcessMapCollisionDelegate = ProcessMapCollision;
            mProcessMapCollisionEffectsDelegate = ProcessMapCollisionEffects;
        }

        public override void OnInitialize(EntityProcess<Sim, Carbon.Simulation.SimCreationPayload> entityProcess)
        {
            // Registers the pooled component IDs of RTSMapObstacleContacts and RTSCollision with
            // this entity process's component pools.
            RTSMapObstacleContacts.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            RTSCollision.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
        }

        protected override void DoProcess(EntityProcess<Sim, Carbon.Simulation.SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            mColliders.Clear();
            // Entities with contacts but no PositionComponent are left out of both passes.
            foreach (var collider in entityProcess.EntitySystem.Query().HasAll<RTSMapObstacleContacts>())
            {
                if (collider.HasComponent<PositionComponent>())
                {
                    mColliders.Add(collider);
                }
            }

            // Every collider is kept to the map before any effect of a collision is posted.
            for (int i = 0; i < mColliders.Count; ++i)
            {
                var collider = mColliders[i];
                // Entities with a Mover3DComponent test against the air layers, all others against
                // the ground layers.
                var groundLayer = mGroundPathfindingGridLayer;
                var gapLayer = mGroundGapLayer;
                if (collider.HasComponent<Mover3DComponent>())
                {
                    groundLayer = mAirPathfindingGridLayer;
                    gapLayer = mAirGapLayer;
                }

                mProcessMapCollisionDelegate(collider, groundLayer, gapLayer, consistencyRecord);
            }

            for (int i = 0; i < mColliders.Count; ++i)
            {
                mProcessMapCollisionEffectsDelegate(mColliders[i], consistencyRecord);
            }
        }

        /// <summary>
        ///     Process the scene when colliding with the map bounds.
        /// </summary>
        private void ProcessMapCollision(Entity<Sim> collidingEntity, PathfindingGridLayer pathfindingGridLayer, VGGapLayer gapLayer, IConsistencyRecord consistencyRecord)
        {
            // Cannot be missing here, since DoProcess only passes entities the query found with
            // RTSMapObstacleContacts.
            var obstacleContacts = collidingEntity.GetComponent<RTSMapObstacleContacts>();

            // Must come first: it empties the shared heap and the contact list and resets both
            // per-axis bound contacts to None, so no contact from the previous tick is enqueued
            // again.
            PrimeObstacleContactComponent(collidingEntity, obstacleContacts);

            // With no attributes both checks apply: the bounds are kept and blocked cells are
            // avoided.
            if (obstacleContacts.Attributes == null || obstacleContacts.Attributes.RemainsInsideMapBounds)
            {
                ComputeAndEnqueueMapBoundContacts(collidingEntity, obstacleContacts, consistencyRecord);
            }

            // Blocked cells are skipped when the layer is null, as after RTSGameMap is unbound, or
            // when the attributes allow overlapping map obstacles.
            if (pathfindingGridLayer != null && (obstacleContacts.Attributes == null || !obstacleContacts.Attributes.OverlapsMapObstacles))
            {
                ComputeAndEnqueueMapObstacleContacts(collidingEntity, pathfindingGridLayer, gapLayer, consistencyRecord);
            }

            // The contacts push the collider out of what it entered.
            var position = collidingEntity.GetComponent<PositionComponent>();
            // Built from the position before any push; comparing against it afterwards tells
            // whether a contact moved the collider.
            var circle = new Circle(position.Position2, MoverHelper.GetRadius(collidingEntity));
            mCollider = circle;
            ProcessEnqueuedContacts(obstacleContacts);

            // The position is written, and the count of kept contacts recorded, only when a push
            // happened.
            if (mCollider.Center != circle.Center)
            {
                consistencyRecord.AddElement(sPenetrationCountLabel, obstacleContacts.MapConstraintContacts.Count);
                position.Position2 = mCollider.Center;
            }

            // Clamping the destination follows the component's RemainsInsideMapBounds, not the
            // attributes flag tested above.
            if (obstacleContacts.RemainsInsideMapBounds)
            {
                ProcessKeepDestinationInsideMap(collidingEntity, consistencyRecord);
            }
        }

        /// <summary>
        /// Takes the contacts deepest first; each one the collider still crosses pushes it out
        /// along the contact's normal and is kept as a constraint of this tick.
        /// </summary>
        private void ProcessEnqueuedContacts(RTSMapObstacleContacts obstacleContacts)
        {
            // Each pop is measured against the centre as already moved by earlier contacts, so
            // contacts that overlap at a corner are resolved against the current position.
            while (mContactProcessingHeap.Count > 0)
            {
                var contactData = mContactProcessingHeap.Pop();
                var offset = Vector2.Dot(contactData.Contact.Normal, mCollider.Center - contactData.Contact.Point);
                // A contact that earlier pushes already cleared is dropped unless ForceEnqueue is
                // set.
                if (offset >= mCollider.Radius + kContactSlop && !contactData.ForceEnqueue)
                {
                    continue;
                }

                if (offset < mCollider.Radius + kContactSlop)
                {
                    // Moves the centre along the normal until it sits radius plus slop from the
                    // edge. Example: radius 2 and offset 0.5 move it by 1.5 plus slop, after which
                    // this contact no longer pushes.
                    mCollider.Center += contactData.Contact.Normal * (mCollider.Radius + kContactSlop - offset);
                }

                obstacleContacts.MapConstraintContacts.Add(contactData);
            }
        }

        private void PrimeObstacleContactComponent(Entity<Sim> collidingEntity, RTSMapObstacleContacts obstacleContacts)
        {
            mContactProcessingHeap.Clear();
            obstacleContacts.MapConstraintContacts.Clear();
            obstacleContacts.XMapBoundContactThisTick.Clear();
            obstacleContacts.YMapBoundContactThisTick.Clear();
        }

        /// <summary>
        /// A collider crossing a bound of the playable area (the whole grid when the level gives
        /// none) touches it; one contact per axis is kept.
        /// </summary>
        private void ComputeAndEnqueueMapBoundContacts(Entity<Sim> collidingEntity, RTSMapObstacleContacts obstacleContacts, IConsistencyRecord consistencyRecord)
        {
            // Uses the position from before ProcessEnqueuedContacts moves it, the same centre the
            // cell contacts are measured from.
            var circle = new Circle(PositionComponent.GetPosition2(collidingEntity), MoverHelper.GetRadius(collidingEntity));
            var bounds = GetBounds();

            // Each axis tests the min side first, so a collider wider than the bounds on an axis
            // gets only the min-side contact.
            if (circle.Center.X - circle.Radius < bounds.Min.X)
            {
                // Normal (1, 0) points into the map and the point sits on the left edge level with
                // the centre. Example: left edge 0, centre x 1, radius 2 give offset 1, and the
                // push moves x to 2 plus slop.
                obstacleContacts.XMapBoundContactThisTick = MakeBoundContact(new Vector2(Real.One, Real.Zero), new Vector2(bounds.Min.X, circle.Center.Y), circle, 0);
            }
            else if (circle.Center.X + circle.Radius > bounds.Max.X)
            {
                obstacleContacts.XMapBoundContactThisTick = MakeBoundContact(new Vector2(-Real.One, Real.Zero), new Vector2(bounds.Max.X, circle.Center.Y), circle, 1);
            }

            if (circle.Center.Y - circle.Radius < bounds.Min.Y)
            {
                obstacleContacts.YMapBoundContactThisTick = MakeBoundContact(new Vector2(Real.Zero, Real.One), new Vector2(circle.Center.X, bounds.Min.Y), circle, 2);
            }
            else if (circle.Center.Y + circle.Radius > bounds.Max.Y)
            {
                obstacleContacts.YMapBoundContactThisTick = MakeBoundContact(new Vector2(Real.Zero, -Real.One), new Vector2(circle.Center.X, bounds.Max.Y), circle, 3);
            }

            // An axis left at None by PrimeObstacleContactComponent still has kInvalidMapIndex and
            // is not enqueued.
            if (obstacleContacts.XMapBoundContactThisTick.MapIndex != RTSMapContactData.kInvalidMapIndex)
            {
                mContactProcessingHeap.Add(obstacleContacts.XMapBoundContactThisTick);
            }
            if (obstacleContacts.YMapBoundContactThisTick.MapIndex != RTSMapContactData.kInvalidMapIndex)
            {
                mContactProcessingHeap.Add(obstacleContacts.YMapBoundContactThisTick);
            }
        }

        /// <summary>
        /// A collider stays inside the map, so the place it moves to does too.
        /// </summary>
        private void ProcessKeepDestinationInsideMap(Entity<Sim> collidingEntity, IConsistencyRecord consistencyRecord)
        {
            // Entities without a MoveDestination have nothing to clamp.
            var destination = collidingEntity.GetComponent<MoveDestination>();
            if (destination == null)
            {
                return;
            }

            var bounds = GetBounds();
            var terminal = destination.TerminalPosition2;
            // The terminal is clamped to the bounds themselves, without the collider's radius.
            // Example: bounds 0 to 100 and terminal (120, 50) give (100, 50); a terminal already
            // inside records nothing.
            var inside = new Vector2(Real.Clamp(terminal.X, bounds.Min.X, bounds.Max.X), Real.Clamp(terminal.Y, bounds.Min.Y, bounds.Max.Y));
            if (inside != terminal)
            {
                consistencyRecord.AddElement(sDestinationLabel, inside.GetChecksum());
                destination.TerminalPosition2 = inside;
            }
        }

        private void ComputeAndEnqueueMapObstacleContacts(Entity<Sim> collidingEntity, PathfindingGridLayer pathfindingGridLayer, VGGapLayer gapLayer, IConsistencyRecord consistencyRecord)
        {
            var position = collidingEntity.GetComponent<PositionComponent>();
            // Uses the current position, so cell contacts and bound contacts are measured from the
            // same centre.
            var circleToBlock = new Circle(position.Position2, MoverHelper.GetRadius(collidingEntity));

            // A collider that went past a blocked cell within the tick is put back first.
            if (FindContinuousCollisions(position.PreviousPosition3.XZ, circleToBlock.Center, circleToBlock, pathfindingGridLayer, consistencyRecord))
            {
                return;
            }

            FindDiscreteCollisions(circleToBlock, pathfindingGridLayer, gapLayer, consistencyRecord);
        }

        /// <summary>
        /// Returns false, so ComputeAndEnqueueMapObstacleContacts always goes on to
        /// FindDiscreteCollisions.
        /// </summary>
        private bool FindContinuousCollisions(Vector2 colliderPosition, Vector2 collisionCheckPosition, Circle circleToBlock, PathfindingGridLayer pathfindingGridLayer, IConsistencyRecord consistencyRecord)
        {
            return false;
        }

        /// <summary>
        /// Every blocked cell the circle reaches into gives a contact: from the cell's nearest
        /// point towards the centre, or, for a centre inside the cell, out through its nearest side.
        /// </summary>
        private void FindDiscreteCollisions(Circle circleToBlock, PathfindingGridLayer pathfindingGridLayer, VGGapLayer gapLayer, IConsistencyRecord consistencyRecord)
        {
            // Scans every cell between those holding the bounding box's corners. Example: centre
            // (5.5, 5.5) and radius 1 span (4.5, 4.5) to (6.5, 6.5), which with one-unit cells is
            // cells 4 to 6 on each axis.
            var gridRect = pathfindingGridLayer.GridRect;
            var low = gridRect.GetCellID(circleToBlock.Center - new Vector2(circleToBlock.Radius, circleToBlock.Radius));
            var high = gridRect.GetCellID(circleToBlock.Center + new Vector2(circleToBlock.Radius, circleToBlock.Radius));

            for (int y = low.Y; y <= high.Y; ++y)
            {
                for (int x = low.X; x <= high.X; ++x)
                {
                    var cell = new GridCellID(x, y);
                    // Cells outside the grid and open cells give no contact.
                    if (!gridRect.IsValidCell(cell) || !pathfindingGridLayer.IsBlocked(cell))
                    {
                        continue;
                    }

                    // Clamping the centre to the cell's rectangle gives the point of the cell
                    // nearest the centre.
                    var cellRect = gridRect.NormalizeCellRect(cell);
                    var closest = new Vector2(Real.Clamp(circleToBlock.Center.X, cellRect.Min.X, cellRect.Max.X), Real.Clamp(circleToBlock.Center.Y, cellRect.Min.Y, cellRect.Max.Y));
                    var toCentre = circleToBlock.Center - closest;

                    // A zero distance means the clamp left the centre where it was, so it lies in
                    // the cell and toCentre gives no direction.
                    if (toCentre.SqrMagnitude == Real.Zero)
                    {
                        // The centre is in the cell: out through the nearest side that leads to a
                        // cell the collider may stand in (through the nearest side when none does).
                        var toLeft = circleToBlock.Center.X - cellRect.Min.X;
                        var toRight = cellRect.Max.X - circleToBlock.Center.X;
                        var toBottom = circleToBlock.Center.Y - cellRect.Min.Y;
                        var toTop = cellRect.Max.Y - circleToBlock.Center.Y;
                        // MaxValue marks that no neighbour is open. Example: toLeft 0.2 with a
                        // blocked left neighbour and toTop 0.4 with an open top neighbour give
                        // 0.4, so the collider leaves through the top.
                        var open = Real.MaxValue;
                        var nearest = Real.Min(Real.Min(toLeft, toRight), Real.Min(toBottom, toTop));
                        if (!pathfindingGridLayer.IsBlocked(new GridCellID(x - 1, y))) open = Real.Min(open, toLeft);
                        if (!pathfindingGridLayer.IsBlocked(new GridCellID(x + 1, y))) open = Real.Min(open, toRight);
                        if (!pathfindingGridLayer.IsBlocked(new GridCellID(x, y - 1))) open = Real.Min(open, toBottom);
                        if (!pathfindingGridLayer.IsBlocked(new GridCellID(x, y + 1))) open = Real.Min(open, toTop);
                        if (open != Real.MaxValue)
                            nearest = open;
                        // Ties go left, then right, bottom, top. The direction passed points into
                        // the cell and is negated, so leaving left gives normal (-1, 0) and the
                        // push ends radius plus slop left of the cell's left edge.
                        if (nearest == toLeft)
                            InsertContactToProcessingHeap(new Vector2(Real.One, Real.Zero), new Vector2(cellRect.Min.X, circleToBlock.Center.Y), circleToBlock);
                        else if (nearest == toRight)
                            InsertContactToProcessingHeap(new Vector2(-Real.One, Real.Zero), new Vector2(cellRect.Max.X, circleToBlock.Center.Y), circleToBlock);
                        else if (nearest == toBottom)
                            InsertContactToProcessingHeap(new Vector2(Real.Zero, Real.One), new Vector2(circleToBlock.Center.X, cellRect.Min.Y), circleToBlock);
                        else
                            InsertContactToProcessingHeap(new Vector2(Real.Zero, -Real.One), new Vector2(circleToBlock.Center.X, cellRect.Max.Y), circleToBlock);
                    }
                    else if (toCentre.SqrMagnitude < circleToBlock.Radius * circleToBlock.Radius)
                    {
                        // The centre lies outside the cell but within the radius of it; the normal
                        // points from the cell's nearest point toward the centre, and a centre
                        // exactly radius away makes no contact.
                        InsertContactToProcessingHeap(-toCentre, closest, circleToBlock);
                    }
                }
            }
        }

        private void InsertGapCollisionsForCell(VGGapLayer gapLayer, Circle circleToBlock, GridCellID cell)
        {
        }

        private void InsertContactToProcessingHeap(Vector2 reverseContactDirection, Vector2 contactPoint, Circle circleToBlock, bool forceQueue = false)
        {
            // The direction passed points into the obstacle, so negating it gives a normal
            // pointing away from it; the offset is taken from the circle as it is now.
            Semiplane contact = Semiplane.Create(-reverseContactDirection, contactPoint);
            mContactProcessingHeap.Add(new RTSMapContactData(contact, circleToBlock, forceQueue));
        }

        private void GetFitInsideConstraintContacts(RTSMapObstacleContacts obstacleContacts, Circle circleToFit, Rect rectToFitIn)
        {
        }

        /// <summary>
        /// A collider held back by the map this tick has hit it, which is posted.
        /// </summary>
        private void ProcessMapCollisionEffects(Entity<Sim> collider, IConsistencyRecord consistencyRecord)
        {
            var obstacleContacts = collider.GetComponent<RTSMapObstacleContacts>();
            // Colliders that kept no constraint this tick, bound or cell, get no events.
            if (obstacleContacts == null || obstacleContacts.MapConstraintContacts.Count == 0)
            {
                return;
            }

            consistencyRecord.AddElement(sMapCollisionResponseLabel, collider.GetChecksum());
            // Both events go out for each such collider, even one whose forced bound contact no
            // longer pushed it; the position event carries the 3D position after the first pass.
            mEventSystem.Post(EntityMapCollisionEvent.GetEvent(collider));
            mEventSystem.Post(PositionChangedEvent.GetEvent(collider, PositionComponent.GetPosition3(collider)));
        }

        /// <summary>
        /// The playable area, or the whole grid when the level gives none.
        /// </summary>
        private Rect GetBounds()
        {
            // A playable area with zero width or height, including the Rect.Zero set on Unbind,
            // counts as none.
            return mPlayableArea.Width > Real.Zero && mPlayableArea.Height > Real.Zero ? mPlayableArea : mGridRect.ToWorldRect();
        }

        private static RTSMapContactData MakeBoundContact(Vector2 normal, Vector2 point, Circle circle, int mapIndex)
        {
            // Bound contacts are always force-enqueued and marked RemainsInsideMap, with the
            // offset taken from the circle as passed.
            var contact = new RTSMapContactData(Semiplane.Create(normal, point), circle, true);
            contact.MapIndex = mapIndex;
            contact.RemainsInsideMap = true;
            return contact;
        }

        #region Service Bindings

        void IUse<LevelAttributes>.Bind(LevelAttributes service)
        {
            // Only the playable area comes from the level; the grid rectangle comes from
            // RTSGameMap.
            this.mPlayableArea = service.PlayableArea;
        }

        void IUse<LevelAttributes>.Unbind(LevelAttributes service)
        {
            this.mGridRect = GridRect.Zero;
            this.mPlayableArea = Rect.Zero;
        }

        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            this.mEventSystem = service;
        }

        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            this.mEventSystem = null;
        }

        void IUse<RTSGameMap>.Bind(RTSGameMap service)
        {
            // The map's grid and layers are cached once at bind time, and DoProcess reads these
            // fields instead of the service.
            this.mGridRect = service.GridRect;
            this.mGroundPathfindingGridLayer = service.GroundPathfindingGridLayer;
            this.mAirPathfindingGridLayer = service.AirPathfindingGridLayer;
            this.mGroundGapLayer = service.GroundGapLayer;
            this.mAirGapLayer = service.AirGapLayer;
        }

        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            // Null layers make ProcessMapCollision skip blocked-cell contacts, while bound
            // contacts are still computed.
            this.mGroundPathfindingGridLayer = null;
            this.mAirPathfindingGridLayer = null;
            this.mGroundGapLayer = null;
            this.mAirGapLayer = null;
        }


        #endregion

        static RTSMapCollisionProcessor()
        {
            // Labels under which values are added to the consistency record.
            sDestinationLabel = Name.Create("{0} Destination");
            sPenetrationCountLabel = Name.Create("{0} PenetrationCount");
            sMapCollisionResponseLabel = Name.Create("{0} MapCollision");
            sEntityCollisionResponseLabel = Name.Create("{0} EntityCollision");
        }
    }
}
