using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class SimulationBaseSettings
    {
        /// <summary>
        /// Simulation tick and sync tick lengths are set separately.
        /// </summary>
        public readonly int MillisecondsPerTick;
        public readonly int MillisecondsPerSyncTick;
        /// <summary>
        /// Time step of one tick, kept in fixed point so every peer computes the same value.
        /// </summary>
        public readonly Real DeltaTime;
        public readonly Real TicksPerMS;
        public readonly Real TicksPerSecond;

        /// <summary>
        /// Every peer must use the same seed for their simulations to stay in step.
        /// </summary>
        public readonly int RNGSeed;

        /// <summary>
        /// Upper bounds used to size entity and component storage.
        /// </summary>
        public readonly int MaxEntities;
        public readonly int MaxComponentsPerEntity;

        public readonly PlayerLoadoutSlot[] PlayerLoadouts;

        /// <summary>
        /// Real-world clock, used only outside the deterministic state.
        /// </summary>
        public readonly IClock WallClock;

        /// <summary>
        /// Cap on how many ticks may pile up waiting to be run.
        /// </summary>
        public readonly int MaxBackloggedTicks;

        /// <summary>
        /// Configured lower bound of the controller's frame delay; without it the session type
        /// picks the default.
        /// </summary>
        public readonly uint? MinSimFrameDelayMS;

        /// <summary>
        /// Name of the level played, used to name the session's replay.
        /// </summary>
        public readonly string LevelName;

        /// <summary>
        /// How many frames the controller's recovery target moves forward per tick while it
        /// catches up.
        /// </summary>
        public readonly uint RecoveryFramesPerTick;

        /// <summary>
        /// A campaign session keeps checkpoints of its commanders' units and progress.
        /// </summary>
        public readonly bool IsCampaignMode;

        /// <summary>
        /// The settings entry of the session's game settings.
        /// </summary>
        public static SimulationBaseSettings Create(IAttributeDatabase gameSettings)
        {
            return gameSettings.GetEntry<SimulationBaseSettings>(null);
        }
    }
}
