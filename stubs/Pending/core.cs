// Stands in for the absent engine. temporary; replaced by the core/data part (AssertUtility, ObjectBase, [AttributeType]) and the presentation part (ProfilerHooks, ICoTaskRegistry) at merge.
namespace Carbon.Core
{
    public static class AssertUtility
    {
        public static void Assert(bool condition) => System.Diagnostics.Debug.Assert(condition);

        public static void Assert(bool condition, string message) => System.Diagnostics.Debug.Assert(condition, message);
    }
}

namespace Carbon.Core.Utility.Profiler
{
    public sealed class ProfilerHooks
    {
    }
}

namespace Carbon.Core.Threading.Lightweight
{
    public interface ICoTaskRegistry
    {
    }
}

namespace Carbon.Attributes
{
    public class ObjectBase
    {
    }

    public sealed class AttributeTypeAttribute : System.Attribute
    {
    }
}
