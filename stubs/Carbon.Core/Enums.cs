// Stands in for the absent engine: modification operations, with every spelling that src/ uses,
// and the operation that undoes each.
namespace Carbon.Core
{
    public enum ModificationOperation
    {
        Invalid = 0,
        Add = 1,
        Addition = Add,
        Added = Add,
        kAdd = Add,
        Remove = 2,
        Removal = Remove,
        Removed = Remove,
        kRemove = Remove,
        Subtract = 3,
        Subtraction = Subtract,
        Set = 4,
        kSet = Set,
        ReplaceIfExists = 5,
        Multiply = 6,
        Multiplication = Multiply,
        Division = 7,
        kOverrideWeak = 8,
        kOverrideStrong = 9,
        Activate = 16,
        Deactivate = 32,
        UnlockTech = 64,
        UnlockTechDependencies = 128,
        UnlockInstanceTech = 256,
    }

    public static class ModificationOperationExtensions
    {
        // Undo of an action posts the opposite of its operation; an operation with no opposite
        // (Set, say) cannot be undone.
        public static ModificationOperation GetOpposite(this ModificationOperation operation)
        {
            switch (operation)
            {
                case ModificationOperation.Add:
                    return ModificationOperation.Remove;
                case ModificationOperation.Remove:
                    return ModificationOperation.Add;
                case ModificationOperation.Multiply:
                    return ModificationOperation.Division;
                case ModificationOperation.Division:
                    return ModificationOperation.Multiply;
                case ModificationOperation.Activate:
                    return ModificationOperation.Deactivate;
                case ModificationOperation.Deactivate:
                    return ModificationOperation.Activate;
                default:
                    return Assertion.InvalidSwitchDefaultCase<ModificationOperation>(operation);
            }
        }
    }

    // The same opposite under the helper class name that callers use.
    public static class ModificationOperationHelper
    {
        public static ModificationOperation GetOpposite(ModificationOperation operation) => operation.GetOpposite();
    }

    public enum PositionModificationOperation
    {
        None = 0,
    }
}
