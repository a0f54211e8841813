// Stands in for the absent engine: the host's file operations (source control check-out before a write).
namespace Carbon.Core.IO
{
    public interface IFileOps
    {
        void OpenFileForEdit(Path<HostPathSystem> path);
    }
}
