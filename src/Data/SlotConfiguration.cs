/*
 * Plain data holder for one player slot: its number, player name, commander choice and the numbers
 * of allied and hostile slots. It carries no attribute metadata, unlike the types around it.
 */
namespace Carbon.Simulation.Data
{
    public class SlotConfiguration
    {
        private int _slot;
        private string _playerName;
        private int _commander;
        private int[] _alliedSlots;
        private int[] _hostileSlots;

        public int Slot
        {
            get => _slot;
            set => _slot = value;
        }

        public string PlayerName
        {
            get => _playerName;
            set => _playerName = value;
        }

        public int CommanderSelection
        {
            get => _commander;
            set => _commander = value;
        }

        /// <summary>
        /// Getters return the stored array itself, so changing its elements changes this
        /// configuration.
        /// </summary>
        public int[] AlliedSlots
        {
            get => _alliedSlots;
            set => _alliedSlots = value;
        }

        public int[] HostileSlots
        {
            get => _hostileSlots;
            set => _hostileSlots = value;
        }
    }
}
