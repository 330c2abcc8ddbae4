/*
 * Abstracts producing a string asynchronously through a single ReadAsync call.
 */
using System.Threading.Tasks;

namespace Common.Remote
{
    internal interface IRemoteStringReader
    {
        Task<string> ReadAsync();
    }
}
