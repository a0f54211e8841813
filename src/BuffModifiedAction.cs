using Carbon.Attributes;
using Carbon.Core;
namespace Carbon.Simulation
{
    /// <summary>
    /// Describes one change to an applied buff and which entity made it.
    /// </summary>
    public struct BuffModifiedAction
    {
        // Directive used on the recipient
        private ModificationOperation _mode;

        // Generic object to be grabbed or passed in on the recipient
        private AppliedBuffEntry _buffEntry;

        // Checking to see if it is this entity making the modification wanted? [Useful for checking owner applied]
        private Suid _targetID;

        public ModificationOperation Mode { get { return _mode; } private set { _mode = value; } }
        public AppliedBuffEntry BuffEntry { get { return _buffEntry; } set { _buffEntry = value; } }
        public Suid TargetID { get { return _targetID; } set { _targetID = value; } }

        /// <summary>
        /// A modification adds or removes a buff that is set.
        /// </summary>
        public bool IsValid { get { return (_mode == ModificationOperation.Add || _mode == ModificationOperation.Remove) && _buffEntry.Buff != null; } }

        public BuffModifiedAction(ModificationOperation mode, AppliedBuffEntry buffEntry, Suid targetID)
        {
            _mode = mode;
            _buffEntry = buffEntry;
            _targetID = targetID;
        }
    }
}
