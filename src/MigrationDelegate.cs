namespace Carbon.Simulation
{
    /// <summary>
    /// Describes a method capable of migrating the contents of one object into another. These may be optionally supplied
    /// and serve to customize the migration process for objects that require it.
    /// </summary>
    /// <param name="source">Object to migrate from.</param>
    /// <param name="destination">Object to migrate into.</param>
    public delegate void MigrationDelegate(object source, object destination, ObjectMigrationCharacteristics migrationCharacteristics);
}
