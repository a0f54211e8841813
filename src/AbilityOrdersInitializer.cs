#region

using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Entry point for setting up ability orders on an entity from its blueprint element: the
    /// entity gets an AbilityOrdersComponent over its AbilityOrdersAttributes, and a GoalsComponent
    /// whose default goal the attributes name.
    /// </summary>
    public class AbilityOrdersInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            entity.AttachComponent(AbilityOrdersComponent.Reserve((AbilityOrdersAttributes)attributes));
            // The orders are carried out as goals, starting from the default one.
            entity.AttachComponent(GoalsComponent.Reserve((AbilityOrdersAttributes)attributes));
        }
    }
}
