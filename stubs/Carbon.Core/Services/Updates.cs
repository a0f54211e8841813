// Stands in for the absent engine: the host's per-frame update registries.
namespace Carbon.Core.Services
{
    public enum UpdatePhase
    {
        PreGameplay,
    }

    public interface IUpdate
    {
        void Update();
    }

    public interface IUpdateRegistry
    {
        void RegisterForUpdates(IUpdate update, UpdatePhase phase);
        void UnregisterForUpdates(IUpdate update);
    }

    public interface IPresUpdate
    {
        string Name { get; }
        void Update();
    }

    public interface IPresUpdateRegistry
    {
        void Register(IPresUpdate update);
        void Deregister(IPresUpdate update);
    }
}
