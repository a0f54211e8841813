// Stands in for the absent engine: the id of a localised string, kept as given.
namespace Carbon.Core
{
    public struct LocStringID
    {
        public string Value;

        public static LocStringID FromString(string id) => new LocStringID { Value = id };
    }
}
