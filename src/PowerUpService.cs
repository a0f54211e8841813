/*
 * Tracks the local player's commander and the global power-up attributes, and turns spawn requests
 * into events. SetUp must come after the event system is bound, because it registers the
 * slot-commanders handler there. That handler stores the valid commander of the local slot, and
 * SpawnPowerup posts a spawn request for that commander at a target's position. TearDown removes
 * the handler.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Core.Utils;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class PowerUpService : ISetUp, IUse<GameAttributes>, IUse<IEventSystem>
    {
        public Entity<Sim> PowerUpCommander { get; private set; }
        public PowerUpGlobalAttributes PowerUpGlobalAttributes { get; private set; }

        private IEventSystem mEventSystem;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SlotCommandersInitializedEventHandler(SlotCommandersInitializedEvent ev)
        {
            for (int i = 0; i < ev.SlotInitializedCommanders.Count; ++i)
            {
                Entity<Sim> commander = ev.SlotInitializedCommanders[i].CommanderEntity;
                // If no slot matches, the previous commander stays; if several match, the last one
                // wins.
                if (ev.SlotInitializedCommanders[i].SlotIndex == ev.LocalSlot && commander.IsValid)
                {
                    PowerUpCommander = commander;
                }
            }
        }

        /// <summary>
        /// Asks for a power-up with the action at the target's position, for the local
        /// commander.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnPowerup(Target<Sim> position, PowerUpActionAttributes actionAttributes)
        {
            // Orientation is left at its default; if no local commander has been seen yet,
            // PowerUpCommander still holds its default value.
            mEventSystem.Post(RequestSpawnPowerUpEvent.GetEvent(position.TargetPosition, default, PowerUpCommander, actionAttributes));
        }

        #region ISetUp
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.SetUp()
        {
            mEventSystem.AddListener<SlotCommandersInitializedEvent>(SlotCommandersInitializedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ISetUp.TearDown()
        {
            mEventSystem.RemoveListener<SlotCommandersInitializedEvent>(SlotCommandersInitializedEventHandler);
        }
        #endregion
        #region IUse<GameAttributes>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            // Null when the game attributes have no power-up attributes or the reference does not
            // resolve.
            PowerUpGlobalAttributes = service.PowerUpAttributes?.Resolved;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            PowerUpGlobalAttributes = null;
        }
        #endregion
        #region IUse<IEventSystem>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            mEventSystem = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            mEventSystem = null;
        }
        #endregion
    }
}
