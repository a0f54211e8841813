// Stands in for the absent engine: modification operations, with every spelling that src/ uses.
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

    public enum PositionModificationOperation
    {
        None = 0,
    }
}
