// Stands in for the absent engine: a reference to an asset of the type by the package that holds it and its id there.
namespace Carbon.Core.Data.References
{
    public readonly struct DataReference<T> where T : class
    {
        public DataReference(string package, uint id)
        {
            Package = package;
            ID = id;
        }

        public string Package { get; }

        public uint ID { get; }
    }
}
