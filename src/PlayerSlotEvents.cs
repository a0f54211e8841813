/*
 * Defines external events for slot changes: the local player's slot, the entity controlled through
 * a slot, and a trade of commanders between two slots. Each event can be built empty or with all
 * of its fields set at once.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// The local player now controls the given slot.
    /// </summary>
    public sealed class LocalSlotChangedEvent : ExternalEvent<LocalSlotChangedEvent>
    {
        public int Slot;

        /// <summary>
        /// With this constructor Slot stays 0 until set.
        /// </summary>
        public LocalSlotChangedEvent()
        {
        }

        public LocalSlotChangedEvent(int slot)
        {
            Slot = slot;
        }
    }

    /// <summary>
    /// The commander entity controlled through a slot changed.
    /// </summary>
    public sealed class PlayerControlEntityChangedEvent : ExternalEvent<PlayerControlEntityChangedEvent>
    {
        public int Slot;
        public Entity<Sim> ControlEntity;

        /// <summary>
        /// With this constructor Slot stays 0 and ControlEntity holds its default until set.
        /// </summary>
        public PlayerControlEntityChangedEvent()
        {
        }

        public PlayerControlEntityChangedEvent(int slot, Entity<Sim> controlEntity)
        {
            Slot = slot;
            ControlEntity = controlEntity;
        }
    }

    /// <summary>
    /// Two slots traded their commanders.
    /// </summary>
    public sealed class SlotCommanderSwappedEvent : ExternalEvent<SlotCommanderSwappedEvent>
    {
        public int OldSlot;
        public int NewSlot;
        /// <summary>
        /// Reports whether the swap involved commanders that are visual only.
        /// </summary>
        public bool HasVisualOnlyCommanders;

        public SlotCommanderSwappedEvent()
        {
        }

        public SlotCommanderSwappedEvent(int oldSlot, int newSlot, bool hasVisualOnlyCommanders)
        {
            OldSlot = oldSlot;
            NewSlot = newSlot;
            HasVisualOnlyCommanders = hasVisualOnlyCommanders;
        }
    }
}
