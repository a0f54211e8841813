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
    /// A single contact plane paired with the signed offset of the circle centre from it. Equality
    /// compares only the plane, and ordering compares only the offset.
    /// </summary>
    public struct RTSMapContactData : System.IEquatable<RTSMapContactData>, System.IComparable<RTSMapContactData>
    {
        public readonly Carbon.Core.Numerics.Q64.Semiplane Contact;
        /// <summary>
        ///     The cached result of dot(contact.Normal, contactCenterOffset).
        /// </summary>
        public readonly Carbon.Core.Numerics.Q64.Real OffsetValue;
        public readonly bool ForceEnqueue;
        public static readonly RTSMapContactData None;

        private RTSMapContactData(Carbon.Core.Numerics.Q64.Semiplane contact, Carbon.Core.Numerics.Q64.Real offsetValue)
        {
            this.Contact = contact;
            this.OffsetValue = offsetValue;
            // This constructor serves None only, so ForceEnqueue is always false for it.
            this.ForceEnqueue = false;
        }

        public RTSMapContactData(Carbon.Core.Numerics.Q64.Semiplane contact, Carbon.Core.Numerics.Q64.Circle generatingCircle, bool forceEnqueue = false)
        {
            this.Contact = contact;
            // Positive when the centre lies along the normal. For example, a normal of (1,0), a
            // point at (2,0) and a centre at (3,0) give an offset of 1.
            this.OffsetValue = Carbon.Core.Numerics.Q64.Vector2.Dot(contact.Normal, generatingCircle.Center - contact.Point);
            this.ForceEnqueue = forceEnqueue;
        }

        /// <summary>
        /// Valid when the offset is at most one half. None, with an offset of minus one, also
        /// counts as valid.
        /// </summary>
        public bool IsValid() => Real.Half >= this.OffsetValue;

        public bool Equals(RTSMapContactData other) => this.Contact.Equals(other.Contact);
        /// <summary>
        /// Ordering uses the raw fixed-point value, which matches numeric order.
        /// </summary>
        public int CompareTo(RTSMapContactData other) => this.OffsetValue.RawValue.CompareTo(other.OffsetValue.RawValue);
        /// <summary>
        /// None uses Semiplane.None with an offset of minus one.
        /// </summary>
        static RTSMapContactData() => None = new RTSMapContactData(Carbon.Core.Numerics.Q64.Semiplane.None, -Real.One);
    }

    /// <summary>
    ///     Processor that implements CollisionComponent for map bounds and gaps.
    /// </summary>
    public class RTSMapCollisionProcessor : SimProcessorBase, Carbon.Core.Services.IUse<global::Carbon.Simulation.Data.LevelAttributes>, Carbon.Core.Services.IUse<Carbon.Core.Events.IEventSystem>, Carbon.Core.Services.IUse<RTSGameMap>
    {
        private static readonly Name sDestinationLabel;
        private static readonly Name sPenetrationCountLabel;
        private static readonly Name sMapCollisionResponseLabel;
        private static readonly Name sEntityCollisionResponseLabel;

        //Cached Map Properties
        private GridRect mGridRect;
        private Rect mPlayableArea;
        private PathfindingGridLayer mGroundPathfindingGridLayer;
        private PathfindingGridLayer mAirPathfindingGridLayer;
        private VGGapLayer mGroundGapLayer;
        private VGGapLayer mAirGapLayer;

        //Event System
        private IEventSystem mEventSystem;

        //Constraint Processing
        private const int kExpectedSimultaneousContacts = 128;
        /// <summary>
        /// A heap orders contacts by offset through CompareTo.
        /// </summary>
        private readonly DAryHeap<RTSMapContactData> mContactProcessingHeap;
        private readonly Collection<VGGap> mGapQueryScratchpad;

        //Delegates
        private readonly Action<Entity<Sim>, PathfindingGridLayer, VGGapLayer, IConsistencyRecord> mProcessMapCollisionDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessMapCollisionEffectsDelegate;

        protected override void DoProcess(EntityProcess<Sim, Carbon.Simulation.SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
        }

        /// <summary>
        ///     Process the scene when colliding with the map bounds.
        /// </summary>
        private void ProcessMapCollision(Entity<Sim> collidingEntity, PathfindingGridLayer pathfindingGridLayer, VGGapLayer gapLayer, IConsistencyRecord consistencyRecord)
        {
        }

        private void ProcessEnqueuedContacts(RTSMapObstacleContacts obstacleContacts)
        {
        }

        private void PrimeObstacleContactComponent(Entity<Sim> collidingEntity, RTSMapObstacleContacts obstacleContacts)
        {
        }

        private void ComputeAndEnqueueMapBoundContacts(Entity<Sim> collidingEntity, RTSMapObstacleContacts obstacleContacts, IConsistencyRecord consistencyRecord)
        {
        }

        private void ProcessKeepDestinationInsideMap(Entity<Sim> collidingEntity, IConsistencyRecord consistencyRecord)
        {
        }

        private void ComputeAndEnqueueMapObstacleContacts(Entity<Sim> collidingEntity, PathfindingGridLayer pathfindingGridLayer, VGGapLayer gapLayer, IConsistencyRecord consistencyRecord)
        {
        }

        private bool FindContinuousCollisions(Vector2 colliderPosition, Vector2 collisionCheckPosition, Circle circleToBlock, PathfindingGridLayer pathfindingGridLayer, IConsistencyRecord consistencyRecord)
        {
            return false;
        }

        private void FindDiscreteCollisions(Circle circleToBlock, PathfindingGridLayer pathfindingGridLayer, VGGapLayer gapLayer, IConsistencyRecord consistencyRecord)
        {
        }

        private void InsertGapCollisionsForCell(VGGapLayer gapLayer, Circle circleToBlock, GridCellID cell)
        {
        }

        private void InsertContactToProcessingHeap(Vector2 reverseContactDirection, Vector2 contactPoint, Circle circleToBlock, bool forceQueue = false)
        {
            Semiplane contact = Semiplane.Create(-reverseContactDirection, contactPoint);
            // The normal is the reverse direction negated, so it points away from the contact
            // direction the caller passed in.
            mContactProcessingHeap.Add(new RTSMapContactData(contact, circleToBlock, forceQueue));
        }

        private void GetFitInsideConstraintContacts(RTSMapObstacleContacts obstacleContacts, Circle circleToFit, Rect rectToFitIn)
        {
        }

        private void ProcessMapCollisionEffects(Entity<Sim> collider, IConsistencyRecord consistencyRecord)
        {
        }

        #region Service Bindings

        void IUse<LevelAttributes>.Bind(LevelAttributes service)
        {
            this.mPlayableArea = service.PlayableArea;
        }

        void IUse<LevelAttributes>.Unbind(LevelAttributes service)
        {
            // Unbinding resets to the zero rectangles.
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
            this.mGridRect = service.GridRect;
            this.mGroundPathfindingGridLayer = service.GroundPathfindingGridLayer;
            this.mAirPathfindingGridLayer = service.AirPathfindingGridLayer;
            this.mGroundGapLayer = service.GroundGapLayer;
            this.mAirGapLayer = service.AirGapLayer;
        }

        void IUse<RTSGameMap>.Unbind(RTSGameMap service)
        {
            this.mGroundPathfindingGridLayer = null;
            this.mAirPathfindingGridLayer = null;
            this.mGroundGapLayer = null;
            this.mAirGapLayer = null;
        }


        #endregion

        static RTSMapCollisionProcessor()
        {
            // Each label is a format pattern where {0} is filled with a name, and the labels are
            // created once per type.
            sDestinationLabel = Name.Create("{0} Destination");
            sPenetrationCountLabel = Name.Create("{0} PenetrationCount");
            sMapCollisionResponseLabel = Name.Create("{0} MapCollision");
            sEntityCollisionResponseLabel = Name.Create("{0} EntityCollision");
        }
    }
}
