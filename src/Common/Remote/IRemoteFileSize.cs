/*
 * Abstracts a remote file whose size, as a long, is fetched asynchronously.
 */
using System.Threading.Tasks;

namespace Common.Remote
{
    public interface IRemoteFileSize
    {
        string Error { get; }
        Task<long> GetSizeAsync();
    }
}
