// Stands in for the absent engine: something whose state folds into the lock-step checksum.
namespace Carbon
{
    public interface IChecksummable
    {
        int GetChecksum();
    }
}
