using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    public abstract class EntityBlueprintElement : ObjectBase
    {
        private EntityLifetimeStage mActivationStage;
        /// <summary>
        /// A cached one-element array, so every caller shares the same instance and must not modify
        /// it.
        /// </summary>
        private static readonly EntityLifetimeStage[] kInitializationStages = new EntityLifetimeStage[1]
        {
          EntityLifetimeStage.Instantiation
        };

        /// <summary>
        /// The editor hides None and Shutdown from this list of choices, but the setter itself
        /// accepts any stage.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Exclude, typeof (EntityLifetimeStage), new object[] { EntityLifetimeStage.None, EntityLifetimeStage.Shutdown })]
        [PropertyMetadata(true, "Activation Stage", "Entity Blueprint Element", "At which stage of the entity lifetime will this component activate.")]
        public virtual EntityLifetimeStage ActivationStage
        {
            get => this.mActivationStage;
            set => this.mActivationStage = value;
        }

        public static EntityLifetimeStage[] InitializationStages => EntityBlueprintElement.kInitializationStages;

        /// <summary>
        /// Set by elements whose data lives in a simulation-side container (grid modifiers).
        /// </summary>
        public bool RequiresSimulationContainer { get; set; }

        /// <summary>
        /// The element's data, found by key.
        /// </summary>
        public ElementAttributeBag Attributes => new ElementAttributeBag(this);

        /// <summary>
        /// The element's data of the type: the element itself, or an object it holds or refers to.
        /// </summary>
        public T GetAttributes<T>() where T : class
        {
            return this as T ?? Attributes.GrabAttribute<T>(typeof(T).Name);
        }

        /// <summary>
        /// The element as the behaviour tree it defines (null for any other element).
        /// </summary>
        public BehaviourTree.AIBehaviourTreeAttributes AIBehaviourTreeAttributes => this as BehaviourTree.AIBehaviourTreeAttributes;
    }
}
