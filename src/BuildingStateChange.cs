using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tells the presentation the state a building of the given construction attributes is in
    /// (posted through the building's entity when it is placed).
    /// </summary>
    public sealed class BuildingStateChange : ExternalEvent<BuildingStateChange>
    {
        public Suid ID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public BuildingState BuildingState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuildingStateChange GetEvent(Suid id, BuildingState buildingState)
        {
            BuildingStateChange ev = Pool.GetEvent();
            ev.ID = id;
            ev.BuildingState = buildingState;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override BuildingStateChange Clone()
        {
            return GetEvent(ID, BuildingState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            ID = default;
            BuildingState = BuildingState.None;
        }
    }
}
