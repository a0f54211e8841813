/*
 * Whether an action context edit writes its result to the principal or the accessory.
 */
namespace Carbon.Simulation
{
    public enum ContextEditMode
    {
        SetResultToPrincipal,
        SetResultToAccessory
    }
}
