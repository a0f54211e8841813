/*
 * Base for game mode states that can copy another state and be released.
 */
namespace Carbon.Simulation
{
    public abstract class GameModeState
    {
        public abstract void Clone(GameModeState toClone);
        public abstract void Release();
    }
}
