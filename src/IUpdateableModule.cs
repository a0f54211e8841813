/*
 * A module with an update, a label, and a checksum of its state.
 */
using Carbon.Core;

namespace Carbon.Simulation
{
    public interface IUpdateableModule
    {
        void Update();
        Name GetLabel();
        int GetChecksum();
    }
}
