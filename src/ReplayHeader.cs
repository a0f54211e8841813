/*
 * Metadata written at the start of a replay file. The constructor takes the level's id from the
 * level attributes, and the RNG seed and player loadouts from the settings, plus the name, date
 * text and build name passed in.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Numerics.Q64.Components;
using Carbon.Core.Numerics.Q64.Math;
using Carbon.Core.Utility;
using Carbon.Simulation.Common.Components;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public struct ReplayHeader
    {
        public Suid LevelToLoad;
        public string Name;
        public string DateTime;
        public int RNGSeed;
        public PlayerLoadoutSlot[] PlayerLoadouts;
        public string BuildName;
        public ReplayHeader(string name, string dateTime, SimulationBaseSettings settings, LevelAttributes levelToLoad, string buildName)
        {
            Name = name;
            DateTime = dateTime;
            LevelToLoad = levelToLoad.Id;
            RNGSeed = settings.RNGSeed;
            // Array assignment copies the reference, so the header shares the loadout array with
            // the settings.
            PlayerLoadouts = settings.PlayerLoadouts;
            BuildName = buildName;
        }
    }
}
