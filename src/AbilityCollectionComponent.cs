using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Pooling;
using Carbon.Core.Collections;
using Carbon.Core.Services;
using Carbon.Core.Diagnostics;
using Carbon.Attributes;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled per-entity component holding the entity's Ability objects, which come from a shared
    /// static pool.
    /// </summary>
    public class AbilityCollectionComponent : PooledComponentBase<Sim, AbilityCollectionComponent>
    {
        public const int kAbilityPoolSize = 19200;
        /// <summary>
        /// The pool grows by half its starting size, 9600 abilities at a time.
        /// </summary>
        public const int kAbilityPoolGrowth = kAbilityPoolSize / 2;

		private const int kAbilitiesPerEntity = 8;

		private AbilityCollectionAttributes mAttributes;

        public readonly AbilityCollection<Ability> Abilities;

        private static StackPool<Ability> sAbilityPool;

        public AbilityCollectionAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mAttributes = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializePooledComponentID(EntitySystem<Sim> entitySystem, PoolManager componentPools)
        {
            // The component pool is set up before the static ability pool, which ReserveAbility
            // needs.
            InitializePooledComponentID(entitySystem, componentPools, new StackPoolSettings<AbilityCollectionComponent>(50, kAbilitiesPerEntity, false));
            InitializeAbilityPool();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShutdownPooledComponentID()
        {
            ShutdownAbilityPool();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityCollectionComponent Reserve(AbilityCollectionAttributes attributes, Entity<Sim> abilityOwner, EntityProcess<Sim, SimCreationPayload> entityProcess, IFrameController frameController)
		{
			AbilityCollectionComponent v = Pool.ReserveObject();
			v.Attributes = attributes;

			// Broadcasts the attach event before returning; the processor's handler fills in the
			// abilities from the attributes.
			EventBroadcaster.Instance.Broadcast(new AbilityCollectionComponentAttachedEvent(abilityOwner, v, entityProcess, frameController));

			return v;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clears the collection when the component is released; whether the Ability objects
            // are also returned depends on Clear(true).
            Abilities.Clear(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeAbilityPool()
        {
            sAbilityPool = new StackPool<Ability>(new StackPoolSettings<Ability>(kAbilityPoolSize, kAbilityPoolGrowth, false));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShutdownAbilityPool()
        {
            sAbilityPool.Dispose();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Ability ReserveAbility(AbilityAttributes attributes, bool persistThroughLifetime)
        {
            // Based on the layout; we should never go above...
            Verify.True(attributes.TriggerRecordList.Count <= Constants.kAbilityTriggerRecordListCapacity, $"{attributes.Name} needs more trigger records");
            Verify.True(attributes.ComplementaryTriggerRecordList.Count <= Constants.kAbilityCompTriggerRecordListCapacity, $"{attributes.Name} needs more comp trigger records");

            Ability v = sAbilityPool.ReserveObject();

            AbilityCastInput.Configuration configuration = default(AbilityCastInput.Configuration);
            configuration.UseInput = attributes.UseInput;
            configuration.StickyRecast = attributes.StickyRecast;
            configuration.StickyRecastDuration = attributes.StickyRecastDuration;

            // Both cast inputs share one configuration and differ only in their debug label.
            v.InUseCastInput.Configure(configuration, $"Ability.InUseCastInput({attributes.Name})");
            v.MostRecentCastInput.Configure(configuration, $"Ability.MostRecentCastInput({attributes.Name})");

            v.PersistThroughLifetime = persistThroughLifetime;
            v.Attributes = attributes;
            // A fresh ability starts as if its last cast had met its condition.
            v.LastCastActionResult = ActionResult.ConditionMet;

            return v;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseAbility(Ability ability)
        {
            sAbilityPool.ReleaseObject(ability);
        }
    }
}
