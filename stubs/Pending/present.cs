// temporary; replaced by the numerics and core/data parts at merge. Stands in for the absent engine:
// only the names that the presentation and tooling stand-ins take as parameters.
namespace Carbon.Core
{
    public struct Name { }

    public struct LocStringID
    {
        public static LocStringID FromString(string id) => default;
    }
}
