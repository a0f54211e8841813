// Stands in for the absent engine: pipeline names that src/ imports (update groups, level metadata, resolvers).
using Carbon.Attributes;

namespace Carbon.Core.Pipeline
{
    public static class FixedUpdateGroup
    {
        public enum SimulationPhases
        {
        }

        public enum SimulationSystems
        {
        }
    }

    public class LevelMetadataInfo
    {
        public Suid ID;
    }

    public interface IEntityReferenceResolver
    {
        void ForceAttributeChain(string typeName);
    }
}
