using Carbon.Core;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Services;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Simulation-side service whose updaters are built from SimStatsToTrack at set-up.
    /// </summary>
    public class SimGameStatsUpdaterService : GameStatsUpdaterServiceBase, ISetUp
    {
        #region Public Methods
        /// <summary>
        /// Runs when the service adds its dependents, before the context binds them: built in
        /// SetUp, the updaters came too late to be registered and bound, and counted nothing.
        /// </summary>
        protected override void CreateStatUpdaters()
        {
            foreach (Reference<StatAttributesBase> attr in ((GlobalGameStatAttributes)mGameAttributes.GameStatAttributes).SimStatsToTrack)
            {
                // FillStatsToInit may add dependent stats as well, so updaters exist for
                // everything an aggregate refers to.
                attr.Data.FillStatsToInit(mStatsToInitScratchpad);
            }
			
			foreach (StatAttributesBase statAttrs in mStatsToInitScratchpad.Values)
            {
                StatUpdaterBase statUpdater = statAttrs.CreateStatUpdater();
                mStatUpdaters.Add(statAttrs.ID, statUpdater);
            }
            // Only the updater map outlives setup.
            mStatsToInitScratchpad.Clear();
        }

        void ISetUp.SetUp()
        {
        }

        void ISetUp.TearDown()
        {
            mStatUpdaters.Clear();
        }

        #endregion
    }
}
