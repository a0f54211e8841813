/*
 * Immutable sample that carries a single flag: whether every local-player entity counted so far
 * passed the tag check, as reported by LocalPlayerProduceEntitiesStatUpdater.
 */
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public struct LocalPlayerStatSample
    {
        #region Readonly/Const Properties

        public readonly bool OnlyFilterEntity;

        #endregion

        #region Public Methods

        public LocalPlayerStatSample(bool onlyFilterEntity)
        {
            OnlyFilterEntity = onlyFilterEntity;
        }

        #endregion
    }
}
