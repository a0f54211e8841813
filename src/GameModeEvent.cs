/*
 * Base for game mode events that can copy another event and be released.
 */
namespace Carbon.Simulation
{
    public abstract class GameModeEvent
    {
        public abstract void Clone(GameModeEvent toClone);
        public abstract void Release();
    }
}
