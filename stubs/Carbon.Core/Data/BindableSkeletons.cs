// Stands in for the absent engine: the skeletons and bones that effects and weapons bind to.
namespace Carbon.Core.Data
{
    public enum BindableSkeletons
    {
        Self,
        Platform
    }

    public enum BindableBones
    {
        Chassis,
        EndPoint,
        EntryPoint,
        TurretPivotHorizontal,
        TurretPivotVertical,
        Muzzle00
    }
}
