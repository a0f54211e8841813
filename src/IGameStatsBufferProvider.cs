/*
 * Looks up the sample buffer of a stat by its Suid.
 */
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public interface IGameStatsBufferProvider
    {
        IStatBuffer GetBufferForStat(Suid statID);
    }
}
