/*
 * Runs the stat updaters on the presentation side. It registers itself with the pres update
 * registry on bind, deregisters on unbind, and forwards each pres update to the base Update. The
 * updaters are built from PresStatsToTrack in CreateStatUpdaters, and TearDown removes them.
 */
using Carbon.Core;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Services;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public class PresGameStatsUpdaterService : GameStatsUpdaterServiceBase, IPresUpdate, ISetUp, IUse<IPresUpdateRegistry>
    {
        #region Public Methods

        /// <summary>
        /// The registry lists this service under the base type's name.
        /// </summary>
        string IPresUpdate.Name => ReflectionTypeHelpers.GetType<GameStatsUpdaterServiceBase>.kName;

        void IUse<IPresUpdateRegistry>.Bind(IPresUpdateRegistry service)
        {
            service.Register(this);
        }

        void IUse<IPresUpdateRegistry>.Unbind(IPresUpdateRegistry service)
        {
            service.Deregister(this);
        }

        void IPresUpdate.Update()
        {
            Update();
        }
        /// <summary>
        /// Runs when the service adds its dependents, so the updaters are registered and bound
        /// with it, as on the simulation side.
        /// </summary>
        protected override void CreateStatUpdaters()
        {
            // Each tracked stat adds entries to the scratchpad through FillStatsToInit before any
            // updater is created.
            foreach (Reference<StatAttributesBase> attr in ((GlobalGameStatAttributes)mGameAttributes.GameStatAttributes).PresStatsToTrack)
            {
                attr.Data.FillStatsToInit(mStatsToInitScratchpad);
            }
			
			// One updater is created for each scratchpad entry and stored under that stat's ID.
			foreach (StatAttributesBase statAttrs in mStatsToInitScratchpad.Values)
            {
                StatUpdaterBase statUpdater = statAttrs.CreateStatUpdater();
                mStatUpdaters.Add(statAttrs.ID, statUpdater);
            }
            // The scratchpad is cleared so a later call starts from empty.
            mStatsToInitScratchpad.Clear();
        }

        void ISetUp.SetUp()
        {
        }

        void ISetUp.TearDown()
        {
            // Clearing the updaters here means CreateStatUpdaters must run again before any stats
            // are tracked.
            mStatUpdaters.Clear();
        }

        #endregion
    }
}
