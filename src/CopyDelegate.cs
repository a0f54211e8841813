namespace Carbon.Simulation
{
    /// <summary>
    /// Describes a method capable of producing a deep copy of object. These may be optionally supplied
    /// and serve to customize the copy process for objects that require it.
    /// </summary>
    /// <param name="source">Object to copy.</param>
    /// <returns>A deep copy of an object.</returns>
    public delegate object CopyDelegate(object source, bool migrate, ObjectMigrationCharacteristics migrationCharacteristics);
}
