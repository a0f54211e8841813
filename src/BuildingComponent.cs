using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A building as the AI infrastructure reads it: its entity, its commander's index, its owner,
    /// whether it is constructed and whether it is a ghost (this version places no separate
    /// placeholder, so none is), its tags, its unit data and its states.
    /// </summary>
    public sealed class BuildingComponent
    {
        public Entity<Sim> This;
        public int PlayerIndex;
        public int OwnerIndex;
        public bool IsConstructed;
        public bool IsGhost;
        public TagSet Tags = new TagSet();
        public UnitComponent Unit = new UnitComponent();
        public StateManagerCollection ThisStateManager = new StateManagerCollection();

        /// <summary>
        /// The view of a building entity: its commander's index and owner, constructed once it is
        /// Completed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BuildingComponent Of(Entity<Sim> building)
        {
            Entity<Sim> commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(building);
            var view = new BuildingComponent
            {
                This = building,
                PlayerIndex = commander.IsValid ? commander.Id : 0,
                OwnerIndex = commander.IsValid ? commander.Id : 0,
                IsConstructed = building.GetComponent<EntityInitializationComponent<Sim>>()?.CurrentLifetimeStage == EntityLifetimeStage.Completed,
            };
            return view;
        }
    }
}
