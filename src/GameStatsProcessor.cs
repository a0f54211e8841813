/*
 * Simulation processor that drives stat updating: on each pass it calls Update on the bound
 * GameStatsUpdaterServiceBase. Bind must happen before any pass runs, because Unbind resets the
 * field to null.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    public sealed class GameStatsProcessor : SimProcessorBase, IUse<GameStatsUpdaterServiceBase>
    {
        #region Public Methods

        public void Bind(GameStatsUpdaterServiceBase service)
        {
            mGameStatsService = service;
        }

        public void Unbind(GameStatsUpdaterServiceBase service)
        {
            mGameStatsService = null;
        }

        /// <summary>
        /// Profiled under the Movement category and under its own name.
        /// </summary>
        public GameStatsProcessor() : base(SimProfilerCategory.Movement, "GameStatsProcessor")
        {
        }

        #endregion

        #region Private Methods

        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // There is no per-entity work; the whole pass is one service update.
            mGameStatsService.Update();
        }

        #endregion

        #region Private Members
        private GameStatsUpdaterServiceBase mGameStatsService;
        #endregion
    }
}
