using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.ExceptionHandling;
using Carbon.Core.Numerics.Q64;
using LitJson;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Defines characteristics of a ProjectileBehaviorComponent
    /// </summary>
    [AttributeType]
    public sealed class ProjectileAttributes :
        EntityBlueprintElement,
        IPostProcessed
    {
        #region Fields

        /// <summary>
        /// How the projectile moves (or if it moves at all)
        /// </summary>
        private ProjectileMovementType _type;

        /// <summary>
        /// Whether the projectile is a tracer.
        /// </summary>
        private bool _isTargetable;

        /// <summary>
        /// Indicates how often to update the target position during movement. Can track once, constantly, or not at all.
        /// </summary>
        private TargetTrackingMode _trackingMode;

        /// <summary>
        /// Whether to lead the target when firing (i.e. aim ahead of where the target will be, rather than where it is)
        /// </summary>
        private TargetLeadingMode _leadingMode;

        /// <summary>
        /// Actions to be triggered on projectile events
        /// </summary>
        private EventTriggerCollection<ProjectileTriggerEventID, ProjectileSimEventTrigger> _eventTriggers;

        /// <summary>
        /// Number of times the projectile can collide with a target before exploding prematurely.
        /// If this is 0, the projectile will not detonate prematurely on collisions
        /// </summary>
        private int _collisionsBeforeDetonation;

        /// <summary>
        /// 2D or 3D arrival test
        /// </summary>
        private Dimensions _arrivalTestType;

        /// <summary>
        /// If true, the projectile will detonate at the end of its flight/reaching its target.
        /// </summary>
        private bool _detonateOnArrival;

        /// <summary>
        /// Whether the projectile has a limited lifetime.
        /// </summary>
        private bool _hasLifetime;

        /// <summary>
        /// How long the projectile exists before terminating itself.
        /// Only used if has lifetime == true
        /// </summary>
        private Real _lifetime;

        /// <summary>
        /// Behavior attributes for guided projectile movement
        /// </summary>
        private ProjectileGuidedAttributes _guidedAttributes;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The type of projectile movement this Component represents.
        /// Determines which movement strategy is used.
        /// </summary>
        [PropertyMetadata(true, "Projectile Type", "Type", "The type of projectile, which determines how it moves.")]
        public ProjectileMovementType Type { get => _type; set => _type = value; }

        /// <summary>
        /// Whether the projectile is a 'Tracer'. When detonating normally, tracers do not check ground clearance.
        /// </summary>
        [PropertyMetadata(true, "Is Tracer", "Type", "Whether the projectile is a tracer (ignores ground clearance).")]
        public bool IsTracer { get => _isTargetable; set => _isTargetable = value; }

        /// <summary>
        /// Whether or not to track the target and update guidance for it.
        /// </summary>
        [PropertyMetadata(true, "Target Tracking Mode", "Targeting", "Whether the target is tracked (i.e. follows target if it moves). Only applies if target is an entity.")]
        public TargetTrackingMode TrackingMode { get => _trackingMode; set => _trackingMode = value; }

        /// <summary>
        /// Whether to lead the target when firing (i.e. aim ahead of where the target will be, rather than where it is)
        /// </summary>
        [PropertyMetadata(true, "Target Leading Mode", "Targeting", "Whether the targeting logic leads the target (i.e. aims ahead predictively)")]
        public TargetLeadingMode LeadingMode { get => _leadingMode; set => _leadingMode = value; }

        /// <summary>
        /// Event triggers to use with this projectile type.
        /// Event triggers determine what is triggered during projectile events.
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Triggers",
            subCategory: "Event Triggers",
            description: "The actions to trigger in response to projectile trigger events")]
        public EventTriggerCollection<ProjectileTriggerEventID, ProjectileSimEventTrigger> EventTriggers { get => _eventTriggers; set => _eventTriggers = value; }

        /// <summary>
        /// Number of times the projectile can collide before detonating. If set to 0, the projectile will not detonate prematurely on collisions.
        /// </summary>
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(
            isAnimatable: true,
            category: "Collision",
            subCategory: "Collisions Before Detonation",
            description: @"How many collisions the projectile can participate in during its flight before it must detonate prematurely.
                         If set to 0, the projectile will not detonate prematurely on collisions.")]
        public int CollisionsBeforeDetonation { get => _collisionsBeforeDetonation; set => _collisionsBeforeDetonation = value; }

        /// <summary>
        /// Whether the projectile detonates prematurely on collisions.
        /// </summary>
        [JsonIgnore(JsonIgnore.Both)]
        [PropertyMetadata(false, "", "", "")]
        public bool DetonateOnCollision => CollisionsBeforeDetonation > 0;

        /// <summary>
        /// Determines whether arrival tests are done in 2D or 3D
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Arrival",
            subCategory: "Arrival Test Type",
            description: @"Whether the projectile performs its arrival test in 2D or 3D.")]
        public Dimensions ArrivalTestType { get => _arrivalTestType; set => _arrivalTestType = value; }

        /// <summary>
        /// Determines whether to detonate on arriving at the destination.
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Detonation",
            subCategory: "Detonate On Arrival",
            description: @"Whether the projectile detonates upon completing its movement (e.g. arriving at its target destination)")]
        public bool DetonateOnArrival { get => _detonateOnArrival; set => _detonateOnArrival = value; }

        /// <summary>
        /// Whether the projectile should be destroyed after a certain amount of time.
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Lifetime",
            subCategory: "Has Lifetime",
            description: @"Whether the projectile detonates after a certain time frame.")]
        public bool HasLifetime { get => _hasLifetime; set => _hasLifetime = value; }

        /// <summary>
        /// The length in time the projectile exists after being launched before destroying itself.
        /// Only used if HasLifetime == true
        /// </summary>
        [PropertyMetadata(
            isAnimatable: true,
            category: "Lifetime",
            subCategory: "Lifetime",
            description: "Time (in seconds) after which the projectile detonates. Only used if 'Has Lifetime' is enabled.")]
        [ValueRange(MinValue = 0)]
        public Real Lifetime { get => _lifetime; set => _lifetime = value; }

        /// <summary>
        /// Gets or sets the behavior attributes used when projectile movement type is set to Guided.
        /// </summary>
        public ProjectileGuidedAttributes GuidedAttributes { get => _guidedAttributes; set => _guidedAttributes = value; }

        #endregion

        #region Constructor

        /// <summary>
        /// Construct the attributes with default values
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectileAttributes()
        {
            // Directed movement is the default; guided movement reads GuidedAttributes, which
            // OnLoad fills in when the data leaves it unset.
            _type = ProjectileMovementType.Directed;
            // The backing field is named _isTargetable but is exposed as IsTracer, so projectiles
            // start as tracers and skip the ground clearance check on normal detonation unless the
            // data turns it off.
            _isTargetable = true;
            // Tracking means the target position keeps updating for the whole flight.
            // Tracking only applies when the target is an entity.
            _trackingMode = TargetTrackingMode.Tracking;
            // Leading is on by default, so the projectile aims at where the target is predicted to
            // be rather than where it is.
            _leadingMode = TargetLeadingMode.LeadTarget;
            // The arrival test uses all three axes by default, so height counts toward arriving.
            // Choosing two dimensions drops the height check.
            _arrivalTestType = Dimensions.ThreeDimensional;
        }

        #endregion Constructor

        /// <summary>
        /// Runs after the attribute database loads this element. It guarantees that
        /// GuidedAttributes is never null afterwards, whatever the data held.
        /// </summary>
        void IPostProcessed.OnLoad(IAttributeDatabase attributeDB)
        {
            // Guided data may be absent for projectiles that do not use guided movement. Filling
            // in an empty instance lets movement code read it without its own null checks.
            if(_guidedAttributes == null)
            {
                // The new instance carries whatever defaults ProjectileGuidedAttributes sets in
                // its constructor, and it is only created when nothing was loaded.
                _guidedAttributes = new ProjectileGuidedAttributes();
            }
        }
    }
}
