/*
 * Entity component holding an entity's abilities, plus the static pool every Ability object comes
 * from. Reserve sets the attributes, attaches the component and posts the attach event that leads
 * the processor to fill it. ReserveAbility and ReleaseAbility hand Ability objects out and take
 * them back; the pool exists only between InitializePooledComponentID and
 * ShutdownPooledComponentID.
 */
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
    public class AbilityCollectionComponent : PooledComponentBase<Sim, AbilityCollectionComponent>
    {
        /// <summary>
        /// Whether an ability of the identity (any, for no ability) cools down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasCooldown(AbilityHelper.AbilityID abilityID)
        {
            // Example: with NoAbility, any ability on cooldown gives true; with a specific ID only
            // an ability with that ID does, and one with null attributes never matches.
            for (int i = 0; i < Abilities.Count; ++i)
            {
                Ability ability = Abilities[i];
                if (ability.OnCooldown && (abilityID == AbilityHelper.AbilityID.NoAbility || ability.Attributes?.AbilityID == abilityID))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Initial size of the shared Ability pool; the growth step is half of it, 9600.
        /// </summary>
        public const int kAbilityPoolSize = 19200;
        public const int kAbilityPoolGrowth = kAbilityPoolSize / 2;

		private const int kAbilitiesPerEntity = 8;

		private AbilityCollectionAttributes mAttributes;

        public readonly AbilityCollection<Ability> Abilities;

        /// <summary>
        /// One pool for all components, created by InitializePooledComponentID and disposed by
        /// ShutdownPooledComponentID.
        /// </summary>
        private static StackPool<Ability> sAbilityPool;

        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public AbilityCollectionComponent()
        {
            Abilities = new AbilityCollection<Ability>();
        }

        public AbilityCollectionAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mAttributes; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mAttributes = value; }
        }

        /// <summary>
        /// Hides the base method so the Ability pool is created together with the component pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static new void InitializePooledComponentID(EntitySystem<Sim> entitySystem, PoolManager componentPools)
        {
            PooledComponentBase<Sim, AbilityCollectionComponent>.InitializePooledComponentID(entitySystem, componentPools);
            InitializeAbilityPool();
		}

		/// <summary>
		/// Tears down in the reverse order of initialization.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static new void ShutdownPooledComponentID()
        {
            ShutdownAbilityPool();
            PooledComponentBase<Sim, AbilityCollectionComponent>.ShutdownPooledComponentID();
        }

        /// <summary>
        /// The returned component is already attached to abilityOwner.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AbilityCollectionComponent Reserve(AbilityCollectionAttributes attributes, Entity<Sim> abilityOwner, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			AbilityCollectionComponent v = Reserve();
			v.Attributes = attributes;

			// Attached to its owner before the attach event is posted, so the processor's handler
			// finds it there and fills in the abilities from the attributes.
			abilityOwner.AttachComponent(v);
			entityProcess.Post(AbilityCollectionComponentAttachedEvent.GetEvent(abilityOwner));

			return v;
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Clears the collection when the component is released; the Ability objects are
            // returned by the processor when it removes them.
            mAttributes = null;
            Abilities.Clear(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitializeAbilityPool()
        {
            sAbilityPool = new StackPool<Ability>(kAbilityPoolSize, kAbilityPoolGrowth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShutdownAbilityPool()
        {
            sAbilityPool.Dispose();
        }
        
        /// <summary>
        /// Configures both cast inputs from the attributes, sets persistence and attributes, and
        /// leaves every other field as Release left it. Example: an Active ability with sticky
        /// recast gets inputs that take input and recast sticky; any other cast type takes no
        /// input.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Ability ReserveAbility(AbilityAttributes attributes, bool persistThroughLifetime)
        {
            Ability v = sAbilityPool.ReserveObject();

            AbilityCastInput.Configuration configuration = default(AbilityCastInput.Configuration);
            // Passive abilities take no cast input.
            configuration.UseInput = attributes.CastType == AbilityCastType.Active;
            configuration.StickyRecast = attributes.HasStickyRecast;

            v.InUseCastInput.Configure(configuration, $"Ability.InUseCastInput({attributes.Name})");
            v.MostRecentCastInput.Configure(configuration, $"Ability.MostRecentCastInput({attributes.Name})");

            v.PersistThroughLifetime = persistThroughLifetime;
            v.Attributes = attributes;
            // A fresh ability starts as if its last cast had succeeded.
            v.LastCastActionResult = ActionResult.Success;

            return v;
        }

        /// <summary>
        /// Call only after the ability has left its collection; its fields are wiped before it can
        /// be reserved again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReleaseAbility(Ability ability)
        {
            // Release resets every field of the ability before it goes back to the pool.
            ability.Release();
            sAbilityPool.ReleaseObject(ability);
        }
    }
}
