// Stands in for the absent engine: the host's registry of co-tasks and the processor that runs them.
namespace Carbon.Core.Threading.Lightweight
{
    public interface ICoTaskRegistry
    {
    }

    public abstract class CoTaskProcessorBase
    {
        public virtual void ReportPrimaryThreadProgress() { }
    }
}
