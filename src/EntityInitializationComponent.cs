/*
 * Pooled component that binds an entity blueprint to an entity and carries a public lifetime
 * stage; UnderConstructionProcessor.GetLifetimeStage reads that stage to tell a ghost site from
 * one in its Construction stage.
 */
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class EntityInitializationComponent<TEntity> : PooledComponentBase<TEntity, EntityInitializationComponent<TEntity>> where TEntity : Carbon.Core.Entities.EntityType
    {
        #region States
        private EntityBlueprint mBlueprint;
        #endregion // States

        public EntityLifetimeStage CurrentLifetimeStage;

        public EntityBlueprint Blueprint
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.mBlueprint; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this.mBlueprint = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityInitializationComponent<TEntity> Reserve(EntityBlueprint blueprint)
        {
            EntityInitializationComponent<TEntity> component = Reserve();
            component.Blueprint = blueprint;
            return component;
        }

        /// <summary>
        /// This override resets nothing, so Blueprint and CurrentLifetimeStage keep their values
        /// through release, and Reserve(blueprint) replaces only Blueprint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
        }
    }
}
